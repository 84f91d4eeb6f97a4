// Replacement of the UI Automation wrapper library: the control patterns, read from the desktop file's attributes.
namespace UIAComWrapper;

public class AutomationPattern
{
    private readonly Func<AutomationElement, object?> create;

    internal AutomationPattern(Func<AutomationElement, object?> create) => this.create = create;

    /// <summary>The pattern of the element, or null where the element does not support it.</summary>
    internal object? Create(AutomationElement element) => create(element);
}

/// <summary>Supported by elements with an IsSelected attribute.</summary>
public class SelectionItemPattern
{
    public static readonly AutomationPattern Pattern =
        new(e => e.Attribute("IsSelected") is { } selected ? new SelectionItemPattern(bool.Parse(selected)) : null);

    private SelectionItemPattern(bool isSelected) => Current = new SelectionItemPatternInformation(isSelected);

    public SelectionItemPatternInformation Current { get; }

    public readonly record struct SelectionItemPatternInformation(bool IsSelected);
}

/// <summary>Supported by elements with a Value attribute.</summary>
public class ValuePattern
{
    public static readonly AutomationProperty ValueProperty = new("Value");

    public static readonly AutomationPattern Pattern =
        new(e => e.Attribute("Value") is { } value ? new ValuePattern(value) : null);

    private ValuePattern(string value) => Current = new ValuePatternInformation(value);

    public ValuePatternInformation Current { get; }

    public readonly record struct ValuePatternInformation(string Value);
}

/// <summary>Supported by every element.</summary>
public class LegacyIAccessiblePattern
{
    public static readonly AutomationPattern Pattern =
        new(e => new LegacyIAccessiblePattern(e.Attribute("Description") ?? "", e.Attribute("DefaultAction") ?? ""));

    private LegacyIAccessiblePattern(string description, string defaultAction) =>
        Current = new LegacyIAccessiblePatternInformation(description, defaultAction);

    public LegacyIAccessiblePatternInformation Current { get; }

    public readonly record struct LegacyIAccessiblePatternInformation(string Description, string DefaultAction);
}
