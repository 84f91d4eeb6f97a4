// Replacement of the UI Automation wrapper library: search conditions and cache requests.
namespace UIAComWrapper;

public abstract class Condition
{
    internal abstract bool Matches(AutomationElement element);
}

public class PropertyCondition(AutomationProperty property, object value) : Condition
{
    internal override bool Matches(AutomationElement element) => Equals(element.GetPropertyValue(property), value);
}

public class OrCondition(params Condition[] conditions) : Condition
{
    internal override bool Matches(AutomationElement element) => conditions.Any(c => c.Matches(element));
}

/// <summary>The properties that elements found while the request is active keep in <see cref="AutomationElement.Cached"/>.</summary>
public class CacheRequest
{
    [ThreadStatic]
    private static Stack<CacheRequest>? active;

    internal static CacheRequest? Current => active is { Count: > 0 } ? active.Peek() : null;

    internal List<AutomationProperty> Properties { get; } = [];

    public AutomationElementMode AutomationElementMode { get; set; } = AutomationElementMode.Full;

    public void Add(AutomationProperty property) => Properties.Add(property);

    public IDisposable Activate()
    {
        (active ??= new Stack<CacheRequest>()).Push(this);
        return new Activation();
    }

    private sealed class Activation : IDisposable
    {
        public void Dispose() => active?.Pop();
    }
}
