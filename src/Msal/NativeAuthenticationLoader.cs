/*
 * Always returns a fresh MSAL-backed authenticator behind the interface.
 */
namespace Zalbevan.Cloud.Msal
{
    public static class NativeAuthenticationLoader
    {
        public static INativeAuthenticator Load()
        {
            return new MsalNativeAuthenticator();
        }
    }
}
