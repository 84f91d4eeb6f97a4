using Microsoft.Extensions.Logging;

namespace Plugins.Brave;

public class Brave144UrlRetreiver : BraveVersionUrlRetreiver
{
    public Brave144UrlRetreiver(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    protected override bool IsVersionSupported(int version) => version >= 144 && version < 146;
}
