namespace Zalbevan.Cloud.Msal
{
    public class NativeAuthenticationResult
    {
        private readonly string _idToken;
        private readonly string _uniqueId;
        private readonly string _accessToken;

        public string IdToken => _idToken;

        public string UniqueId => _uniqueId;

        public string AccessToken => _accessToken;

        /// <summary>
        /// The tokens and account id of one sign-in or silent token request.
        /// </summary>
        public NativeAuthenticationResult(string idToken, string uniqueId, string accessToken)
        {
            _idToken = idToken;
            _uniqueId = uniqueId;
            _accessToken = accessToken;
        }
    }
}
