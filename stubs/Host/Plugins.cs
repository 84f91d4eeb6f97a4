// Stand-in for the host application's plug-in API: the mark of a plug-in class that the host creates at start,
// what the host tells a plug-in about itself, and its translations.
namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public record PluginSpec(string Name);

    /// <param name="AssemblyDir">The folder of the plug-in's files.</param>
    /// <param name="ContentDir">The folder of the plug-in's data.</param>
    public record PluginContext(PluginSpec Spec, string AssemblyDir, string ContentDir);
}

namespace Finkit.ManicTime.Common
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    /// <summary>Translations answer their keys.</summary>
    public class Translator : ITranslator
    {
        public string GetTranslation(string key) => key;
    }
}
