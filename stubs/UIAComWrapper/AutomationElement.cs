// Replacement of the UI Automation wrapper library: an element of the in-memory desktop (see Desktop).
using System.Collections;
using System.Xml.Linq;

namespace UIAComWrapper;

public enum TreeScope
{
    Element = 1,
    Children = 2,
    Descendants = 4,
    Subtree = 7,
}

public enum AutomationElementMode
{
    None,
    Full,
}

public class AutomationProperty
{
    internal AutomationProperty(string name) => Name = name;

    /// <summary>The desktop file's attribute that holds the property.</summary>
    internal string Name { get; }
}

public class ElementNotAvailableException : Exception
{
    public ElementNotAvailableException() : base("The element is no longer on the desktop.")
    {
    }
}

public class AutomationElement
{
    public static readonly AutomationProperty ControlTypeProperty = new("ControlType");
    public static readonly AutomationProperty AutomationIdProperty = new("AutomationId");
    public static readonly AutomationProperty NameProperty = new("Name");
    internal static readonly AutomationProperty HelpTextProperty = new("HelpText");
    internal static readonly AutomationProperty IsEnabledProperty = new("IsEnabled");

    private readonly XElement node;
    private readonly Dictionary<AutomationProperty, object?>? cache;
    private readonly AutomationElementMode mode;

    private AutomationElement(XElement node, CacheRequest? request)
    {
        this.node = node;
        mode = request?.AutomationElementMode ?? AutomationElementMode.Full;
        cache = request?.Properties.ToDictionary(p => p, GetPropertyValue);
    }

    public static AutomationElement? FromHandle(nint handle) =>
        Desktop.FindWindow(handle) is { } window ? new AutomationElement(window, CacheRequest.Current) : null;

    /// <summary>The live properties of the element.</summary>
    public AutomationElementInformation Current =>
        mode == AutomationElementMode.Full
            ? new AutomationElementInformation(GetPropertyValue)
            : throw new InvalidOperationException("The element was cached without a live reference.");

    /// <summary>The properties that the cache request active when the element was found asked for.</summary>
    public AutomationElementInformation Cached => new(GetCachedPropertyValue);

    private XElement Node =>
        node.AncestorsAndSelf().Last() == Desktop.Root ? node : throw new ElementNotAvailableException();

    public object? GetCachedPropertyValue(AutomationProperty property) =>
        cache != null && cache.TryGetValue(property, out var value)
            ? value
            : throw new InvalidOperationException($"The property {property.Name} is not cached.");

    internal object? GetPropertyValue(AutomationProperty property) => property.Name switch
    {
        "ControlType" => ControlType.LookupByName(Node.Name.LocalName),
        "IsEnabled" => Node.Attribute(property.Name) is not { } enabled || bool.Parse(enabled.Value),
        _ => (string?)Node.Attribute(property.Name),
    };

    internal string? Attribute(string name) => (string?)Node.Attribute(name);

    public AutomationElement? FindFirst(TreeScope scope, Condition condition) => Find(scope, condition).FirstOrDefault();

    public AutomationElementCollection FindAll(TreeScope scope, Condition condition) => new(Find(scope, condition).ToArray());

    private IEnumerable<AutomationElement> Find(TreeScope scope, Condition condition)
    {
        var self = Node;
        var nodes = Enumerable.Empty<XElement>();
        if (scope.HasFlag(TreeScope.Element))
            nodes = nodes.Append(self);
        nodes = nodes.Concat(scope.HasFlag(TreeScope.Descendants) ? self.Descendants() : scope.HasFlag(TreeScope.Children) ? self.Elements() : []);
        var request = CacheRequest.Current;
        return nodes.Select(n => new AutomationElement(n, request)).Where(condition.Matches);
    }

    public bool TryGetCurrentPattern(AutomationPattern pattern, out object? patternObject)
    {
        patternObject = pattern.Create(this);
        return patternObject != null;
    }
}

public class AutomationElementInformation
{
    private readonly Func<AutomationProperty, object?> read;

    internal AutomationElementInformation(Func<AutomationProperty, object?> read) => this.read = read;

    public string Name => (string?)read(AutomationElement.NameProperty) ?? "";

    public string AutomationId => (string?)read(AutomationElement.AutomationIdProperty) ?? "";

    public string HelpText => (string?)read(AutomationElement.HelpTextProperty) ?? "";

    public bool IsEnabled => (bool)read(AutomationElement.IsEnabledProperty)!;

    public ControlType ControlType => (ControlType)read(AutomationElement.ControlTypeProperty)!;
}

/// <summary>
/// Only IEnumerable is implemented here, while the System.Windows.Automation collection this
/// imitates is an ICollection with CopyTo and SyncRoot.
/// </summary>
public class AutomationElementCollection(AutomationElement[] elements) : IEnumerable
{
    public int Count => elements.Length;

    public AutomationElement this[int index] => elements[index];

    public IEnumerator GetEnumerator() => elements.GetEnumerator();
}

public class ControlType
{
    private static readonly Dictionary<string, ControlType> types = [];

    public static readonly ControlType Button = LookupByName("Button");
    public static readonly ControlType Document = LookupByName("Document");
    public static readonly ControlType Edit = LookupByName("Edit");
    public static readonly ControlType Group = LookupByName("Group");
    public static readonly ControlType Pane = LookupByName("Pane");
    public static readonly ControlType Tab = LookupByName("Tab");
    public static readonly ControlType TabItem = LookupByName("TabItem");
    public static readonly ControlType Text = LookupByName("Text");

    private ControlType(string programmaticName) => ProgrammaticName = programmaticName;

    /// <summary>
    /// Holds the bare desktop element name, such as Button, whereas the library's ProgrammaticName
    /// carries a ControlType. prefix, as in ControlType.Button.
    /// </summary>
    public string ProgrammaticName { get; }

    /// <summary>The control type of a desktop file's element name.</summary>
    public static ControlType LookupByName(string name)
    {
        lock (types)
        {
            if (!types.TryGetValue(name, out var type))
                types[name] = type = new ControlType(name);
            return type;
        }
    }

    public override string ToString() => ProgrammaticName;
}
