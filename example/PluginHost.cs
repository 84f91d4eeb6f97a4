using System.Reflection;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using UIAComWrapper;

namespace Example;

/// <summary>Does the host application's part: starts the plug-ins the way it does and runs their jobs.</summary>
public class PluginHost
{
    /// <summary>The plug-in assemblies, as the host finds them in its plug-in folder.</summary>
    public static readonly string[] PluginAssemblies = ["AffinitySuite", "NewOutlook", "Brave"];

    private readonly TextWriter output;
    private readonly TextWriter errors;

    public PluginHost(TextWriter output, TextWriter errors)
    {
        this.output = output;
        this.errors = errors;

        var services = new ServiceCollection();
        services.AddLogging();

        var types = PluginAssemblies.SelectMany(name => LoadableTypes(Assembly.Load(name))).ToArray();
        foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(IServiceConfigurator).IsAssignableFrom(t)))
            Try($"plug-in {type.Name} not configured", () => ((IServiceConfigurator)Activator.CreateInstance(type)!).ConfigureServices(services));

        Services = services.BuildServiceProvider();
        foreach (var type in types.Where(t => t.IsDefined(typeof(PluginAttribute))))
            Try($"plug-in {type.Name} not started", () => Activator.CreateInstance(type, type.GetConstructors()[0].GetParameters().Select(p => Resolve(p.ParameterType)).ToArray()));
    }

    public IServiceProvider Services { get; }

    /// <summary>Lists what the plug-ins registered.</summary>
    public void List()
    {
        foreach (var retriever in Services.GetServices<IDocumentRetreiver>())
            output.WriteLine($"document retriever: {retriever.GetType().FullName}");
        foreach (var provider in Services.GetServices<IApplicationStatusProvider>())
            output.WriteLine($"status provider: {provider.GetType().FullName}");
    }

    /// <summary>
    /// Asks the document retrievers, by call order, for the document of a window of the desktop file, then the
    /// status providers for its status.
    /// </summary>
    public void Window(string desktopFile, nint handle)
    {
        Desktop.Load(desktopFile);
        var window = Desktop.FindWindow(handle) ?? throw new ArgumentException($"No window {handle} in {desktopFile}.");
        var application = new ApplicationInfo
        {
            ProcessName = (string?)window.Attribute("ProcessName") ?? "",
            ProcessId = (int?)window.Attribute("ProcessId"),
            Product = (string?)window.Attribute("Product"),
            ProductMajorPart = (int?)window.Attribute("ProductMajorPart"),
            WindowHandle = handle,
            WindowTitle = Desktop.GetWindowText(handle) ?? "",
        };

        var document = Services.GetServices<IDocumentRetreiver>()
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0)
            .Select(r => Try($"document retriever {r.GetType().Name} failed", () => r.GetDocument(application)))
            .FirstOrDefault(d => !string.IsNullOrEmpty(d?.DocumentGroupName));
        output.WriteLine(document == null
            ? "document: none"
            : $"document: {document.DocumentGroupName} | {document.DocumentName} | {document.DocumentType}");

        var process = new ActiveProcess { ProcessName = application.ProcessName, ProductMajorPart = application.ProductMajorPart };
        var status = Services.GetServices<IApplicationStatusProvider>()
            .Select(p => Try($"status provider {p.GetType().Name} failed", () => p.GetApplicationStatus(process, handle)))
            .FirstOrDefault(s => s != null);
        output.WriteLine($"status: {status?.ToString() ?? "none"}");
    }

    private object Resolve(Type type) =>
        type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Func<>)
            ? typeof(PluginHost).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Static)!
                .MakeGenericMethod(type.GenericTypeArguments).Invoke(null, [Services])!
            : Services.GetRequiredService(type);

    private static Func<T> Factory<T>(IServiceProvider provider) where T : notnull => () => provider.GetRequiredService<T>();

    /// <summary>The types of the assembly that load here (those that derive from WPF classes don't).</summary>
    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.OfType<Type>();
        }
    }

    /// <summary>Runs a part of a plug-in; where it fails, reports that on one line and goes on, as the host does.</summary>
    private T? Try<T>(string what, Func<T> action)
    {
        try
        {
            return action();
        }
        catch (Exception ex)
        {
            errors.WriteLine($"{what}: {ex.GetBaseException().Message}");
            return default;
        }
    }

    private void Try(string what, Action action) => Try<object?>(what, () => { action(); return null; });
}
