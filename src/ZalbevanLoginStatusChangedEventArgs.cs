/*
 * Carries the parsed user to LoginStatusChanged handlers, where null user data signals a
 * signed-out state.
 */
using System;

namespace Zalbevan.Cloud
{
    public class ZalbevanLoginStatusChangedEventArgs : EventArgs
    {
        private readonly ZalbevanUserData _userData;

        public ZalbevanUserData UserData => _userData;

        public ZalbevanLoginStatusChangedEventArgs(ZalbevanUserData userData)
        {
            _userData = userData;
        }
    }
}
