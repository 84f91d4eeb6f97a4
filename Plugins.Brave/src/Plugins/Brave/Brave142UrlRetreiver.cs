using Microsoft.Extensions.Logging;

namespace Plugins.Brave;

public class Brave142UrlRetreiver : BraveVersionUrlRetreiver
{
    public Brave142UrlRetreiver(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    protected override bool IsVersionSupported(int version) => version == 142;
}
