/*
 * Obtains Microsoft Graph tokens through MSAL and hands each result, with the serialized token
 * cache, to Office365Credentials. RefreshTokenSilentlyAsync first copies the saved cache bytes
 * into tokenCacheByteStore. BeforeTokenCacheAccess then loads those bytes into a fresh client, and
 * the method asks for a silent token for the first cached account. When MSAL says user interaction
 * is needed, it falls back to the interactive AuthenticateAsync. AfterTokenCacheAccess writes any
 * changed cache back into tokenCacheByteStore, and that field is what SetGlobalCredentials
 * receives afterwards.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Finkit.ManicTime.Shared.Logging;
    using Microsoft.Identity.Client;

    public class Office365Authentication
    {
        private readonly Office365Credentials globalCredentials;
        /// <summary>
        /// Both cache callbacks and both token methods share this field; it carries the cache bytes
        /// from loading to saving.
        /// </summary>
        private byte[]? tokenCacheByteStore;
        private const string TokenCacheFormat = "MsalV3";

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            this.globalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync(CancellationToken cancellationToken)
        {
            var client = PublicClientApplicationBuilder
                .Create(AuthenticationConstants.ClientId)
                .WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount, true)
                .WithRedirectUri(AuthenticationConstants.ReplyUri)
                .Build();
            
            // Only the after-access hook is set here, so the interactive flow starts from an empty
            // in-memory cache.
            client.UserTokenCache.SetAfterAccess(AfterTokenCacheAccess);

            var authentication = await client
                .AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
                .ExecuteAsync(cancellationToken);

            globalCredentials.SetGlobalCredentials(authentication, tokenCacheByteStore, TokenCacheFormat);
        }
        
        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate, CancellationToken cancellationToken)
        {
            try
            {
                // The bytes are loaded before the branch so the field already holds them when
                // BeforeTokenCacheAccess runs.
                tokenCacheByteStore = globalCredentials.SerializedTokenCache;
                
                if (shouldAuthenticate)
                {
                    await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
                    return;
                }
                
                var client = PublicClientApplicationBuilder
                    .Create(AuthenticationConstants.ClientId)
                    .WithRedirectUri(AuthenticationConstants.ReplyUri)
                    .Build();

                // Before-access deserializes the stored bytes, which lets GetAccountsAsync see
                // earlier signed-in accounts.
                client.UserTokenCache.SetBeforeAccess(BeforeTokenCacheAccess);

                var accounts = await client
                    .GetAccountsAsync()
                    .ConfigureAwait(false);
                
                // This is attached after the accounts are listed, so it captures the cache changes
                // made by the silent acquisition.
                client.UserTokenCache.SetAfterAccess(AfterTokenCacheAccess);

                // With no cached account, FirstOrDefault gives null and MSAL raises
                // MsalUiRequiredException, which is handled below.
                var authentication = await client.AcquireTokenSilent(AuthenticationConstants.GraphScopes, accounts.FirstOrDefault())
                    .ExecuteAsync();

                globalCredentials.SetGlobalCredentials(authentication, tokenCacheByteStore, TokenCacheFormat);
            }
            catch (Exception e)
            {
                // Only a UI-required failure leads to interactive sign-in; any other error is
                // logged and rethrown.
                if (!(e is MsalUiRequiredException))
                {
                    ApplicationLog.WriteError(e);
                    throw;
                }
                else
                {
                    await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }
        
        private void BeforeTokenCacheAccess(TokenCacheNotificationArgs args)
        {
            if (tokenCacheByteStore != null)
            {
                try
                {
                    // MsalV3 is tried first, then AdalV3; if both fail, the errors are only logged
                    // and the cache stays empty.
                    args.TokenCache.DeserializeMsalV3(tokenCacheByteStore);
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);
                    try
                    {
                        args.TokenCache.DeserializeAdalV3(tokenCacheByteStore);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.WriteError(ex);
                    }
                }
            }
        }

        private void AfterTokenCacheAccess(TokenCacheNotificationArgs args)
        {
            // The cache is serialized only when MSAL changed it, so otherwise the loaded bytes
            // stay as they were.
            if (args.HasStateChanged)
            {
                tokenCacheByteStore = args.TokenCache.SerializeMsalV3();
            }
        }
    }
}
