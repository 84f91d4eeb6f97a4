using ManicTime.Client.Plugins.Brave;
using Microsoft.Extensions.Logging;

namespace Plugins.Brave;

/// <summary>The address bar of Brave 116 and later, which stands on the same automation path as in Brave 88.</summary>
public class Brave116Automation : Brave88Automation
{
    public Brave116Automation(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }
}
