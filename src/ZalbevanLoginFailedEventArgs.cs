/*
 * Carries the exception from a failed authenticator call to LoginFailed handlers.
 */
using System;

namespace Zalbevan.Cloud
{
    public class ZalbevanLoginFailedEventArgs : EventArgs
    {
        private readonly Exception _error;

        public Exception Error => _error;

        public ZalbevanLoginFailedEventArgs(Exception error)
        {
            _error = error;
        }
    }
}
