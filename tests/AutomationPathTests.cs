/*
 * Tests how an automation path of control-type rules walks the in-memory desktop down from a
 * window handle; the constructor reloads the desktop before each test.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Plugins.Common;
using UIAComWrapper;

namespace Tests;

public class AutomationPathTests
{
    private const nint Window = 10;

    public AutomationPathTests() => Desktop.Load(HostRun.Desktop);

    private static AutomationPath Path(bool childrenOnly, params AutomationNodeRule[] rules) =>
        new(rules, NullLogger.Instance, childrenOnly);

    [Fact]
    public void ChildrenOnlyPathIsFollowedFromTheWindowDownTryingEveryCandidate()
    {
        var pane = new AutomationNodeRule(ControlType.Pane, null);
        var edit = new AutomationNodeRule(ControlType.Edit, null);

        Assert.Equal("example.org", Path(true, pane, pane, edit).GetTextValue(Window));
        // With children only, pane then edit stops one level above the edit that pane, pane, edit
        // reaches, so no element is found.
        Assert.False(Path(true, pane, edit).TestPath(Window));
        Assert.Equal("example.org", Path(false, pane, edit).GetTextValue(Window));
    }

    [Fact]
    public void RuleConditionSelectsTheElementAndTextFallsBackToName()
    {
        var path = Path(false, new AutomationNodeRule(ControlType.Edit, e => e.Current.Name == "label"));

        Assert.Equal("label", path.GetTextValue(Window));
        Assert.Equal("help", path.GetHelpTextValue(Window));
        // Handle 99 names no window on the desktop, so the read gives null.
        Assert.Null(path.GetNameValue(99));
    }
}
