/*
 * Wraps a native authenticator and reports sign-in, sign-out and cached-session results through
 * two events. LoginStatusChanged carries the parsed user, or null after sign-out, and LoginFailed
 * carries the exception. Start must run first, because every other method calls through the
 * authenticator field it fills. Login and logout report only through the events, while the cache
 * lookup blocks and returns its answer. User details come from the payload segment of the result's
 * ID token.
 */
using System;
using System.Text;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Zalbevan.Cloud.Msal;

namespace Zalbevan.Cloud
{
    public class ZalbevanCloudClient
    {
        /// <summary>
        /// Null until Start assigns it; calls made earlier throw NullReferenceException, which the
        /// catching methods turn into LoginFailed or a false cache result.
        /// </summary>
        private INativeAuthenticator _nativeAuthenticator;

        public event EventHandler<ZalbevanLoginStatusChangedEventArgs> LoginStatusChanged;
        
        public event EventHandler<ZalbevanLoginFailedEventArgs> LoginFailed;

        public ZalbevanCloudClient()
        {
        }

        public void Start()
        {
            _nativeAuthenticator = NativeAuthenticationLoader.Load();

            CreatePublicClientApplication();
        }

        public void Stop()
        {

        }

        public void CreatePublicClientApplication()
        {
            try
            {
                _nativeAuthenticator.CreatePublicClientApplication();
            }
            catch (Exception e)
            {
                LoginFailed?.Invoke(this, new ZalbevanLoginFailedEventArgs(e));
            }

            // This check runs even when creation failed above, because its own failures are caught
            // and give false. A cached token that parses to user data announces an already
            // signed-in user without any login call.
            if (TryGetUserDataFromCache(out var cachedUserData))
            {
                LoginStatusChanged?.Invoke(this, new ZalbevanLoginStatusChangedEventArgs(cachedUserData));
            }
        }

        /// <summary>
        /// Returns at once; the outcome arrives only through LoginStatusChanged or LoginFailed.
        /// </summary>
        public void LoginAsync(string uiLanguage, params string[] additionalParameters)
        {
            Helpers.StartNewTask(() =>
            {
                try
                {
                    var authenticationResult = this.SignIn(uiLanguage, additionalParameters).GetAwaiter().GetResult();
                    var userData = ParseZalbevanUserData(authenticationResult);

                    LoginStatusChanged?.Invoke(this, new ZalbevanLoginStatusChangedEventArgs(userData));
                }
                catch (Exception e)
                {
                    LoginFailed?.Invoke(this, new ZalbevanLoginFailedEventArgs(e));
                }
            }, TaskCreationOptions.LongRunning);
        }

        public void LogoutAsync()
        {
            Helpers.StartNewTask(() =>
            {
                try
                {
                    // The boolean from SignOut is not checked: any completion without an exception
                    // is reported as a status change with null user data.
                    this.SignOut().GetAwaiter().GetResult();
                    LoginStatusChanged?.Invoke(this, new ZalbevanLoginStatusChangedEventArgs(null));
                }
                catch (Exception e)
                {
                    LoginFailed?.Invoke(this, new ZalbevanLoginFailedEventArgs(e));
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Unlike the login methods, this waits on its task, so the caller blocks until the silent
        /// lookup ends. It returns true only when a result parsed into user data; any exception is
        /// logged and gives false with a null out value.
        /// </summary>
        public bool TryGetUserDataFromCache(out ZalbevanUserData parsedUserData)
        {
            ZalbevanUserData userData = null;
            var cachedTokenAvailable = false;

            Helpers.StartNewTask(() =>
            {
                try
                {
                    var authenticationResult = _nativeAuthenticator.AcquireTokenFromCache().Result;
                    userData = ParseZalbevanUserData(authenticationResult);
                    cachedTokenAvailable = userData != null;
                }
                catch (Exception e)
                {
                    Tracer.Warning($"AcquireSilentlyAsync failed! exception: {e.Message}");
                    cachedTokenAvailable = false;
                }
            }, TaskCreationOptions.LongRunning).Wait();

            parsedUserData = userData;

            return cachedTokenAvailable;
        }

        public async Task<NativeAuthenticationResult> SignIn(string uiLanguage, params string[] additionalParameters)
        {
            return await _nativeAuthenticator.SignIn(uiLanguage, additionalParameters);
        }

        public async Task<bool> SignOut()
        {
            return await _nativeAuthenticator.SignOut();
        }

        private static ZalbevanUserData ParseZalbevanUserData(NativeAuthenticationResult result)
        {
            // Null here makes TryGetUserDataFromCache return false.
            if (result == null)
            {
                return null;
            }

            var idToken = ParseIdToken(result.IdToken);
            // JObject's indexer returns null for a missing claim, so an absent claim leaves its
            // field null instead of throwing.
            var firstName = idToken["given_name"]?.ToString();
            var lastName = idToken["family_name"]?.ToString();
            var displayName = idToken["name"]?.ToString();
            var emailAddress = idToken["email"]?.ToString();
            var accountId = result.UniqueId;

            return new ZalbevanUserData(firstName, lastName, displayName, emailAddress, accountId, result.AccessToken);
        }

        private static JObject ParseIdToken(string idToken)
        {
            // A JWT has header, payload and signature segments joined by dots, and only the
            // payload is decoded. A token with no dot throws here, and the callers' catch blocks
            // handle that.
            var jwtPayload = idToken.Split('.')[1];

            jwtPayload = Base64UrlDecode(jwtPayload);

            return JObject.Parse(jwtPayload);
        }

        private static string Base64UrlDecode(string s)
        {
            // Maps the URL-safe alphabet back to standard Base64.
            s = s.Replace('-', '+').Replace('_', '/');

            switch (s.Length % 4)
            {
                case 0:
                    // Length is a multiple of 4 - no padding needed
                    break;
                default:
                    // Restores stripped padding: a length of 10 gives 10 % 4 = 2, so two '=' bring
                    // it to 12, while a length of 11 gets one.
                    s = s.PadRight(s.Length + (4 - (s.Length % 4)) % 4, '=');
                    break;
            }

            var bytes = Convert.FromBase64String(s);

            return Encoding.UTF8.GetString(bytes, 0, bytes.Count());
        }
    }
}
