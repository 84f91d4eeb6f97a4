/*
 * Holds the fixed sign-in settings that Office365Authentication passes to MSAL: the client id, the
 * redirect URI and the Graph permission scopes it requests.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    using System;
    using Microsoft.Graph;

    public static class AuthenticationConstants
    {
        public const string ClientId = "00000000-0000-0000-0000-000000000000";
        public const string ReplyUri = "http://localhost";

        /// <summary>
        /// Each scope has the Constants.BaseGraphScopeUrl prefix removed, so only the short
        /// permission name is requested.
        /// </summary>
        public static string[] GraphScopes =
        {
            Scopes.User.Read.Replace(Constants.BaseGraphScopeUrl, String.Empty),
            Scopes.Calendars.Read.Replace(Constants.BaseGraphScopeUrl, String.Empty),
            Scopes.Calendars.ReadWrite.Replace(Constants.BaseGraphScopeUrl, String.Empty)
        };
    }
}
