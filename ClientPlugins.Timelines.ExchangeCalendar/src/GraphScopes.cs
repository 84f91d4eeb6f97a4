// The Microsoft Graph permission scopes that the sign-in asks for, where AuthenticationConstants' using points:
// no served Microsoft.Graph package holds them.
namespace Microsoft.Graph
{
    public static class Constants
    {
        /// <summary>The base of the scope addresses, which MSAL's scopes leave out.</summary>
        public const string BaseGraphScopeUrl = "https://graph.microsoft.com/";
    }

    public static class Scopes
    {
        public static class User
        {
            public const string Read = Constants.BaseGraphScopeUrl + "User.Read";
        }

        public static class Calendars
        {
            public const string Read = Constants.BaseGraphScopeUrl + "Calendars.Read";

            public const string ReadWrite = Constants.BaseGraphScopeUrl + "Calendars.ReadWrite";
        }
    }
}
