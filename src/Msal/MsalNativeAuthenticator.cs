/*
 * Wraps an MSAL public client application for interactive and silent sign-in.
 * CreatePublicClientApplication reads client id, authority and scopes from a JSON file and
 * attaches file-backed cache callbacks. Every other method depends on the application and scopes
 * it sets. Each result is reduced to id token, unique id and access token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;

namespace Zalbevan.Cloud.Msal
{
    /// <summary>
    /// Signs in with MSAL, using the settings in msalsettings.json beside this assembly, and keeps the
    /// token cache in a file under the user's local application data folder.
    /// </summary>
    public class MsalNativeAuthenticator : INativeAuthenticator
    {
        /// <summary>
        /// This single per-user path is shared by every instance and process, so one sign-in is
        /// visible to later clients.
        /// </summary>
        private static readonly string CacheFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalbevan", "msal.cache");

        private IPublicClientApplication _application;
        private string[] _scopes;

        public void CreatePublicClientApplication()
        {
            // A missing file throws here, and a missing key throws at its indexer, so nothing is
            // built.
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(
                Path.GetDirectoryName(typeof(MsalNativeAuthenticator).Assembly.Location), "msalsettings.json")));
            _scopes = settings["Scopes"].ToObject<string[]>();
            _application = PublicClientApplicationBuilder.Create(settings["ClientId"].ToString())
                .WithB2CAuthority(settings["Authority"].ToString())
                .WithRedirectUri("http://localhost")
                .Build();

            // Reloads the file before each cache access, so writes from other instances are picked
            // up.
            _application.UserTokenCache.SetBeforeAccess(args =>
            {
                if (File.Exists(CacheFile))
                {
                    args.TokenCache.DeserializeMsalV3(File.ReadAllBytes(CacheFile));
                }
            });
            // Writes only when the cache changed, creating the folder first on a first save.
            _application.UserTokenCache.SetAfterAccess(args =>
            {
                if (args.HasStateChanged)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
                    File.WriteAllBytes(CacheFile, args.TokenCache.SerializeMsalV3());
                }
            });
        }

        public async Task<NativeAuthenticationResult> AcquireTokenFromCache()
        {
            // Only the first cached account is used; with none the caller gets null rather than an
            // exception.
            var account = (await _application.GetAccountsAsync()).FirstOrDefault();
            if (account == null)
            {
                return null;
            }

            return ToNativeResult(await _application.AcquireTokenSilent(_scopes, account).ExecuteAsync());
        }

        public async Task<NativeAuthenticationResult> SignIn(string uiLanguage, params string[] additionalParameters)
        {
            // Kept out of the cache key, or a later silent request would miss the cached token.
            var queryParameters = new Dictionary<string, (string, bool)> { ["ui_locales"] = (uiLanguage, false) };
            foreach (var parameter in additionalParameters)
            {
                // Splits at the first '=' only, so "a=b=c" gives name "a" and value "b=c". An
                // entry without '=' throws. A repeated name, ui_locales included, takes its last
                // value.
                var nameAndValue = parameter.Split('=', 2);
                queryParameters[nameAndValue[0]] = (nameAndValue[1], false);
            }

            return ToNativeResult(await _application.AcquireTokenInteractive(_scopes)
                .WithExtraQueryParameters(queryParameters).ExecuteAsync());
        }

        public async Task<bool> SignOut()
        {
            // Removes every cached account, and each removal passes through the after-access
            // callback to the file.
            foreach (var account in await _application.GetAccountsAsync())
            {
                await _application.RemoveAsync(account);
            }

            // Always true; failures surface as exceptions instead.
            return true;
        }

        private static NativeAuthenticationResult ToNativeResult(AuthenticationResult result)
        {
            return new NativeAuthenticationResult(result.IdToken, result.UniqueId, result.AccessToken);
        }
    }
}
