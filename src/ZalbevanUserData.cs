/*
 * Holds one signed-in user's names, email, account id and access token, taken from an
 * authentication result.
 */
namespace Zalbevan.Cloud
{
    public class ZalbevanUserData
    {
        /// <summary>
        /// First and last name stay settable after construction, while the other four fields are
        /// fixed by the constructor.
        /// </summary>
        private string _firstName;
        private string _lastName;
        private readonly string _displayName;
        private readonly string _emailAddress;
        private readonly string _accountId;
        private readonly string _accessToken;

        public string FirstName
        {
            set => _firstName = value;
            get => _firstName;
        }

        public string LastName
        {
            set => _lastName = value;
            get => _lastName;
        }

        public string DisplayName => _displayName;

        public string EmailAddress => _emailAddress;

        public string AccountId => _accountId;

        public string AccessToken => _accessToken;

        /// <summary>
        /// Any argument may be null, because a missing ID token claim reaches this constructor as
        /// null.
        /// </summary>
        public ZalbevanUserData(string firstName, string lastName, string displayName, string emailAddress, string accountId, string accessToken)
        {
            FirstName = firstName;
            LastName = lastName;
            _displayName = displayName;
            _emailAddress = emailAddress;
            _accountId = accountId;
            _accessToken = accessToken;
        }
    }
}
