using Microsoft.Extensions.Logging;

namespace Plugins.Brave;

public class Brave89UrlRetreiver : BraveVersionUrlRetreiver
{
    public Brave89UrlRetreiver(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    protected override bool IsVersionSupported(int version) => version >= 89 && version < 92;
}
