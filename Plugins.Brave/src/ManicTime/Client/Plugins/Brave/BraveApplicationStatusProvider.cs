/*
 * Reports whether a Brave window is private or active, for versions below 142 or unknown, caching
 * the answer once per process. The title comes from UI Automation and is compared with the native
 * window text. When the title starts with that text, a profile name is parsed from the remainder.
 * The window then counts as private unless BraveUserProfileAutomation finds an enabled button
 * named after that profile. Other titles count as private only when they end with " - Tor
 * Browser". Any error is logged and read as not private.
 */
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.Win;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using System.Text;
using System.Text.RegularExpressions;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave;
[ApplicationStatusProvider(ApplicationStatusCacheOption = ApplicationStatusCacheOption.OncePerProcess)]
public class BraveApplicationStatusProvider : IApplicationStatusProvider
{
    private readonly BraveUserProfileAutomation automation;
    private readonly ILogger<BraveApplicationStatusProvider> _log;

    public BraveApplicationStatusProvider(ILoggerFactory loggerFactory)
    {
        _log = loggerFactory.CreateLogger<BraveApplicationStatusProvider>();
        automation = new BraveUserProfileAutomation(loggerFactory);
    }


    internal bool IsIncognitoMode(nint handle)
    {
        var window = AutomationElement.FromHandle(handle);

        if (window == null || string.IsNullOrEmpty(window.Current.Name))
            return false;

        try
        {
            // A null window text makes StartsWith throw, and that exception is caught below and
            // reported as not private.
            return HasIncognitoPrivateUserProfile(handle, window.Current.Name);
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error getting status");
        }

        return false;
    }

    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
    {
        // Unlike the URL retrievers, this check accepts a null version; for example, 141 and null
        // qualify but 142 does not.
        if (Helpers.IsApplicationSupported(process.ProcessName) && (process.ProductMajorPart == null || process.ProductMajorPart < 142))
        {
            return IsIncognitoMode(windowHandle) ? ApplicationStatus.Private : ApplicationStatus.Active;
        }

        return null;
    }

    private bool HasIncognitoPrivateUserProfile(nint handle, string windowTitle)
    {
        var brandPart = GetWindowText(handle);

        if(!windowTitle.StartsWith(brandPart, StringComparison.OrdinalIgnoreCase))
        {
            return windowTitle.EndsWith(" - Tor Browser", StringComparison.OrdinalIgnoreCase);
        }

        // For the trimmed remainder "(Work) - x", the group captures "(Work) ". Trimming and
        // stripping the parentheses gives "Work". The dash must be followed by whitespace, or
        // there is no match.
        var match = Regex.Match(windowTitle.Substring(brandPart.Length).Trim(),  @"(?<userProfile>.[^-]+)-(\s+.*)");
        if (match.Success)
        {
            return IsIncognitoUserProfile(handle, match.Groups["userProfile"].ToString().Trim().TrimStart('(').TrimEnd(')'));
        }

        return false;
    }

    private bool IsIncognitoUserProfile(nint handle, string user)
    {
        // If no matching profile button is found, the profile is taken as private.
        if(!automation.TestRules(handle, user))
        {
            return true;
        }

        var userName = automation.GetUserProfile(handle, user);

        // A null name from the path also counts as private.
        return userName == null;
    }

    private static string GetWindowText(IntPtr hWnd)
    {
        // One extra character leaves room for the terminating null. Null is returned when no
        // characters are copied.
        StringBuilder text = new StringBuilder(WindowsFunctions.GetWindowTextLength(hWnd) + 1);
        if (WindowsFunctions.GetWindowText(hWnd, text, text.Capacity) > 0)
            return text.ToString();

        return null;
    }
}
