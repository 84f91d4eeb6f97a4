using Microsoft.Extensions.Logging;

namespace Plugins.Brave;

public class Brave143UrlRetreiver : BraveVersionUrlRetreiver
{
    public Brave143UrlRetreiver(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    protected override bool IsVersionSupported(int version) => version == 143;
}
