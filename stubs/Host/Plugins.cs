// Stand-in for the host application's plug-in API: the mark of a plug-in class that the host creates at start.
namespace Finkit.ManicTime.Shared.Plugins;

[AttributeUsage(AttributeTargets.Class)]
public class PluginAttribute : Attribute
{
}
