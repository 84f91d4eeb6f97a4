using Microsoft.Extensions.Logging;

namespace Plugins.Brave;

public class Brave146UrlRetreiver : BraveVersionUrlRetreiver
{
    public Brave146UrlRetreiver(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    protected override bool IsVersionSupported(int version) => version >= 146;
}
