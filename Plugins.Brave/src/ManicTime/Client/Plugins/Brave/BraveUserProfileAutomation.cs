/*
 * Finds the toolbar button for a named Brave profile through UI Automation. GetPath builds a new
 * path on every call, because its final predicate captures the user name. The path runs through
 * four panes to an enabled button whose name equals the user, with an empty legacy accessible
 * description and a non-empty default action. TestRules checks that the path resolves, and
 * GetUserProfile returns the matched element's name.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using UIAComWrapper;
using Microsoft.Extensions.Logging;
using Plugins.Common;

namespace ManicTime.Client.Plugins.Brave;
public class BraveUserProfileAutomation
{
    private readonly ILogger<BraveUserProfileAutomation> log;

    public BraveUserProfileAutomation(ILoggerFactory loggerFactory)
    {
        this.log = loggerFactory.CreateLogger<BraveUserProfileAutomation>();
    }

    private AutomationPath GetPath(string user)
    {
        // The && chain short-circuits, so the pattern is extracted only after the enabled and name
        // checks pass.
        return new AutomationPath(
            [
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Button, element => element.Current.IsEnabled && element.Current.Name == user && AutomationHelpers.TryExtractPattern<LegacyIAccessiblePattern>(element, LegacyIAccessiblePattern.Pattern).Current.Description == "" && AutomationHelpers.TryExtractPattern<LegacyIAccessiblePattern>(element, LegacyIAccessiblePattern.Pattern).Current.DefaultAction != "")
            ], this.log, true);
    }
    public bool TestRules(nint windowHandle, string user)
    {
        log.LogDebug("TestRules called.");
        return GetPath(user).TestPath(windowHandle);
    }

    public string GetUserProfile(nint windowHandle, string user)
    {
        // When found, the name equals user by the predicate. The status provider reads a null
        // result as a private window.
        return GetPath(user).GetNameValue(windowHandle);
    }
}
