using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Plugins.Common;

/// <summary>One step of an <see cref="AutomationPath"/>: the element's control type and a test that it must pass.</summary>
public class AutomationNodeRule
{
    private readonly Func<AutomationElement, bool>? condition;

    public AutomationNodeRule(ControlType controlType, Func<AutomationElement, bool>? condition)
    {
        ControlType = controlType;
        this.condition = condition;
    }

    public ControlType ControlType { get; }

    public bool Matches(AutomationElement element) => condition == null || condition(element);
}

/// <summary>
/// Selects the element of a window that a chain of rules leads to: the first rule matches an element below the
/// window, each next rule an element below the one before, trying every candidate until the whole chain matches.
/// </summary>
public class AutomationPath
{
    private readonly AutomationNodeRule[] rules;
    private readonly ILogger log;
    private readonly TreeScope scope;

    /// <param name="childrenOnly">
    /// true: every rule matches a direct child (the path is written out from the window down);
    /// false: any element below (the path names only the elements that matter).
    /// </param>
    public AutomationPath(AutomationNodeRule[] rules, ILogger log, bool childrenOnly)
    {
        this.rules = rules;
        this.log = log;
        scope = childrenOnly ? TreeScope.Children : TreeScope.Descendants;
    }

    public bool TestPath(nint windowHandle) => Find(windowHandle) != null;

    /// <summary>The value of the element (its Name where it has no value), or null where the path leads nowhere.</summary>
    public string? GetTextValue(nint windowHandle) =>
        Find(windowHandle) is { } element
            ? AutomationHelpers.TryExtractPattern<ValuePattern>(element, ValuePattern.Pattern)?.Current.Value ?? element.Current.Name
            : null;

    public string? GetNameValue(nint windowHandle) => Find(windowHandle)?.Current.Name;

    public string? GetHelpTextValue(nint windowHandle) => Find(windowHandle)?.Current.HelpText;

    private AutomationElement? Find(nint windowHandle)
    {
        var window = AutomationElement.FromHandle(windowHandle);
        var found = window == null ? null : Find(window, 0);
        if (found == null)
            log.LogDebug("No element on the path in window {WindowHandle}.", windowHandle);
        return found;
    }

    private AutomationElement? Find(AutomationElement parent, int index)
    {
        if (index == rules.Length)
            return parent;

        var rule = rules[index];
        foreach (AutomationElement candidate in parent.FindAll(scope, new PropertyCondition(AutomationElement.ControlTypeProperty, rule.ControlType)))
        {
            if (rule.Matches(candidate) && Find(candidate, index + 1) is { } found)
                return found;
        }

        return null;
    }
}

public static class AutomationHelpers
{
    /// <summary>The pattern of the element, or null where the element does not support it.</summary>
    public static T? TryExtractPattern<T>(AutomationElement element, AutomationPattern pattern) where T : class =>
        element.TryGetCurrentPattern(pattern, out var found) ? found as T : null;
}
