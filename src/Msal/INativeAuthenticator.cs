/*
 * Sets out a native sign-in back end: build the client application first, then read a cached
 * token, sign in interactively, or sign out.
 */
using System.Threading.Tasks;

namespace Zalbevan.Cloud.Msal
{
    public interface INativeAuthenticator
    {
        /// <summary>
        /// The other members use what this builds, so it must run first.
        /// </summary>
        void CreatePublicClientApplication();

        /// <summary>
        /// Null when no account is cached.
        /// </summary>
        Task<NativeAuthenticationResult> AcquireTokenFromCache();

        Task<NativeAuthenticationResult> SignIn(string uiLanguage, params string[] additionalParameters);

        Task<bool> SignOut();
    }
}
