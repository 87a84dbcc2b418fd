/*
 * Obtains Microsoft Graph calendar tokens through MSAL and hands the result, with the serialized
 * token cache and its format tag, to the shared Office365Credentials. RefreshTokenSilentlyAsync is
 * the main entry: it loads the stored cache bytes, then either signs in interactively or rebuilds
 * the cache through the before-access callback and requests a token silently for the first cached
 * account. The serializedTokenCache field is the state shared between the entry methods and the
 * two cache callbacks, so each callback must be registered before the MSAL call whose cache access
 * it should see.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Microsoft.Identity.Client;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class AuthenticationConstants
    {
        public const string ClientId = "00000000-0000-0000-0000-000000000000";
        public const string ReplyUri = "http://localhost";
        /// <summary>
        /// offline_access asks for a refresh token, which silent renewal relies on.
        /// </summary>
        public static string[] GraphScopes = { "https://graph.microsoft.com/Calendars.Read", "https://graph.microsoft.com/User.Read", "offline_access", "openid" };
    }

    public class Office365Authentication
    {
        private readonly Office365Credentials myGlobalCredentials;
        private byte[] serializedTokenCache;
        private const string SerializationVersion = "MsalV3";

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            myGlobalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync(CancellationToken cancellationToken)
        {
            var app = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
            .WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount, true)
            .WithRedirectUri(AuthenticationConstants.ReplyUri)
            .Build();

            // Registered before the token request so the cache it writes is captured in
            // serializedTokenCache before SetGlobalCredentials reads it.
            app.UserTokenCache.SetAfterAccess(AfterAccessNotification);

            var result = await app.AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
                .ExecuteAsync(cancellationToken);

            myGlobalCredentials.SetGlobalCredentials(result, serializedTokenCache, SerializationVersion);
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate, CancellationToken cancellationToken)
        {
            try
            {
                // Loaded first so BeforeAccessNotification has bytes to deserialize and an
                // unchanged cache is passed back as is.
                serializedTokenCache = myGlobalCredentials.SerializedTokenCache;

                if (shouldAuthenticate)
                {
                    await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
                    return;
                }

                var app = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                .WithRedirectUri(AuthenticationConstants.ReplyUri)
                .Build();

                // Must precede GetAccountsAsync; without it the cache is empty and no account is
                // found.
                app.UserTokenCache.SetBeforeAccess(BeforeAccessNotification);

                var accounts = await app.GetAccountsAsync().ConfigureAwait(false);

                app.UserTokenCache.SetAfterAccess(AfterAccessNotification);

                // With no cached account the account is null, which MSAL answers with
                // MsalUiRequiredException, sending control to interactive sign-in.
                var result = await app.AcquireTokenSilent(AuthenticationConstants.GraphScopes, accounts.FirstOrDefault())
                        .ExecuteAsync();

                myGlobalCredentials.SetGlobalCredentials(result, serializedTokenCache, SerializationVersion);
            }
            catch (MsalUiRequiredException)
            {
                await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Other failures, including those from the forced interactive path, are logged and
                // swallowed, leaving the global credentials unchanged.
                ApplicationLog.WriteError(ex);
            }
        }

        private void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            if (serializedTokenCache != null)
            {
                try
                {
                    // If neither MSAL v3 nor ADAL v3 parsing succeeds, the cache stays empty and
                    // the silent request falls through to interactive sign-in.
                    args.TokenCache.DeserializeMsalV3(serializedTokenCache, false);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    try
                    {
                        args.TokenCache.DeserializeAdalV3(serializedTokenCache);
                    }
                    catch (Exception retryEx)
                    {
                        ApplicationLog.WriteError(retryEx);
                    }
                }
            }
        }

        private void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            if (args.HasStateChanged)
            {
                serializedTokenCache = args.TokenCache.SerializeMsalV3();
            }
        }
    }
}
