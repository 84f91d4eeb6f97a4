using Microsoft.Extensions.Logging;

namespace Plugins.Brave;

public class Brave92UrlRetreiver : BraveVersionUrlRetreiver
{
    public Brave92UrlRetreiver(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    protected override bool IsVersionSupported(int version) => version >= 92 && version < 116;
}
