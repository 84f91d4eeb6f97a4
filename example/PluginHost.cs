/*
 * Plays the host's part for the plug-in assemblies. The constructor loads each assembly and lets
 * its service configurators fill one service collection, then builds the provider; only after that
 * does it create the plug-in classes, filling their constructors from the provider. The two
 * registries are registered under several interfaces, so what plug-ins register through those
 * interfaces is what List and Timeline read back. Window feeds one window of a desktop file to the
 * document retrievers and status providers. Failures inside plug-in code are written to the error
 * writer and do not stop the run.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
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
    public static readonly string[] PluginAssemblies = ["AffinitySuite", "NewOutlook", "Brave", "GoogleCalendar", "ExchangeCalendar", "OutlookCalendar", "CustomTitle"];

    /// <summary>
    /// Day number 0: a date two days later is day 2, a day earlier is day -1.
    /// </summary>
    private static readonly DateTime FirstDay = new(2000, 1, 1);

    private readonly TextWriter output;
    private readonly TextWriter errors;
    private readonly TimelineRegistry timelines = new();
    private readonly SourceTypeRegistry sources = new();

    public PluginHost(TextWriter output, TextWriter errors)
    {
        this.output = output;
        this.errors = errors;

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<GlobalAppSettings>();
        services.AddSingleton<ITranslator, Translator>();
        services.AddSingleton<ITimelineTypeRegistry>(timelines);
        services.AddSingleton<ITimelineFactory>(timelines);
        services.AddSingleton<ITimelineEntityFactory>(timelines);
        services.AddSingleton<ISourceTypeRegistry>(sources);
        services.AddSingleton<TimelinesMessageClient>();
        services.AddSingleton<IPE, PE>();
        services.AddSingleton(TimeProvider.System);

        // Both folder arguments of every PluginContext get this one directory: PLUGIN_CONTENT_DIR
        // where it is set, else content under the current directory.
        var contentDir = Environment.GetEnvironmentVariable("PLUGIN_CONTENT_DIR") ?? Path.Combine(Environment.CurrentDirectory, "content");
        // Each assembly is loaded and its types listed once; both passes below use these same
        // pairs, so a plug-in's configurators and plug-in classes share one context.
        var plugins = PluginAssemblies
            .Select(name => (Context: new PluginContext(new PluginSpec(name), contentDir, contentDir), Types: LoadableTypes(Assembly.Load(name))))
            .ToArray();
        foreach (var (context, types) in plugins)
        {
            // Every constructor parameter of a configurator is given the plug-in's context, as no
            // provider exists yet; a configurator that fails to be created or to configure is
            // reported and the others still run.
            foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(IServiceConfigurator).IsAssignableFrom(t)))
                Try($"plug-in {type.Name} not configured", () => ((IServiceConfigurator)Create(type, _ => context)).ConfigureServices(services));
        }

        // Built once, after every configurator has run; services added to the collection later are
        // not seen through Services.
        Services = services.BuildServiceProvider();
        foreach (var (context, types) in plugins)
        {
            // A PluginContext parameter gets the plug-in's own context and every other parameter
            // comes from Resolve; the created instance is not kept here.
            foreach (var type in types.Where(t => t.IsDefined(typeof(PluginAttribute))))
                Try($"plug-in {type.Name} not started", () => Create(type, p => p == typeof(PluginContext) ? context : Resolve(p)));
        }
    }

    public IServiceProvider Services { get; }

    /// <summary>Lists what the plug-ins registered.</summary>
    public void List()
    {
        foreach (var sourceType in sources.SourceTypes)
            output.WriteLine($"source type: {sourceType.Name}");
        foreach (var timelineType in timelines.TimelineTypes)
            output.WriteLine($"timeline type: {timelineType.TypeName} ({timelineType.Spec.Name})");
        foreach (var (name, loader) in sources.DayViewLoaders)
            output.WriteLine($"day view loader: {name}: {loader.GetType().FullName}");
        foreach (var (name, fetcher) in sources.ActivityFetchers)
            output.WriteLine($"activity fetcher: {name}: {fetcher.GetType().FullName}");
        foreach (var (name, createViewModel) in sources.AddTimelineViewModelFactories)
            output.WriteLine($"wizard: {name}: {createViewModel.Method.ReturnType.FullName}");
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
        // Throws when the desktop file holds no window with this handle.
        var window = Desktop.FindWindow(handle) ?? throw new ArgumentException($"No window {handle} in {desktopFile}.");
        // A null process name or window title becomes an empty string; the other fields stay null
        // where the window has no such value.
        var application = new ApplicationInfo
        {
            ProcessName = (string?)window.Attribute("ProcessName") ?? "",
            ProcessId = (int?)window.Attribute("ProcessId"),
            Product = (string?)window.Attribute("Product"),
            ProductMajorPart = (int?)window.Attribute("ProductMajorPart"),
            WindowHandle = handle,
            WindowTitle = Desktop.GetWindowText(handle) ?? "",
        };

        // Retrievers run in ascending CallOrder, and those without the attribute count as 0;
        // OrderBy keeps registration order among equal orders. The query is lazy, so retrievers
        // after the first whose document has a non-empty group name are never called, and one that
        // throws counts as null so the next is tried.
        var document = Services.GetServices<IDocumentRetreiver>()
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0)
            .Select(r => Try($"document retriever {r.GetType().Name} failed", () => r.GetDocument(application)))
            .FirstOrDefault(d => !string.IsNullOrEmpty(d?.DocumentGroupName));
        output.WriteLine(document == null
            ? "document: none"
            : $"document: {document.DocumentGroupName} | {document.DocumentName} | {document.DocumentType}");

        var process = new ActiveProcess { ProcessName = application.ProcessName, ProductMajorPart = application.ProductMajorPart };
        // Providers run in registration order and lazily: the first non-null status ends the
        // search, and a provider that throws is reported and skipped.
        var status = Services.GetServices<IApplicationStatusProvider>()
            .Select(p => Try($"status provider {p.GetType().Name} failed", () => p.GetApplicationStatus(process, handle)))
            .FirstOrDefault(s => s != null);
        output.WriteLine($"status: {status?.ToString() ?? "none"}");
    }

    /// <summary>
    /// Creates the timeline of the timeline file, then prints its day view from <paramref name="from"/> to
    /// <paramref name="to"/> and its activity search over the days from <paramref name="from"/> to the day before <paramref name="to"/>.
    /// </summary>
    public void Timeline(string timelineFile, DateTime from, DateTime to)
    {
        // The file is one JSON object whose "type" names a registered timeline type. Each other
        // member sets the timeline's public property of that name, deserialised to the property's
        // type; for example, {"type":"T","SourceAddress":"a"} sets SourceAddress to "a". A member
        // with no such property throws.
        var settings = JsonDocument.Parse(File.ReadAllText(timelineFile)).RootElement;
        var typeName = settings.GetProperty("type").GetString()!;
        // The type name doubles as the display name.
        var timeline = timelines.Create(typeName, typeName);
        foreach (var setting in settings.EnumerateObject().Where(s => s.Name != "type"))
        {
            var property = timeline.GetType().GetProperty(setting.Name) ?? throw new ArgumentException($"{typeName} timelines have no {setting.Name}.");
            property.SetValue(timeline, setting.Value.Deserialize(property.PropertyType));
        }
        timeline.State = TimelineState.Connected;
        // An empty SourceTypeName falls back to the timeline type name; the result keys both the
        // loader and the fetcher lookups, which throw KeyNotFoundException where the plug-in
        // registered none.
        var sourceTypeName = string.IsNullOrEmpty(timeline.SourceTypeName) ? typeName : timeline.SourceTypeName;

        output.WriteLine("day view:");
        // BeginLoad answers through a callback. The completion source turns that into a task whose
        // Result blocks this thread until the callback runs, and TrySetResult ignores any later
        // call.
        var loaded = new TaskCompletionSource<(Dictionary<Timeline, DayViewLoadResult>? Results, Exception? Error)>();
        // Asks for this one timeline only, with a new object as its value.
        sources.DayViewLoaders[sourceTypeName].BeginLoad(new() { [timeline] = new object() }, from, to, (results, error) => loaded.TrySetResult((results, error)));
        var (results, error) = loaded.Task.Result;
        if (error != null)
            errors.WriteLine($"day view failed: {error.GetBaseException().Message}");
        else
            Print(results?.GetValueOrDefault(timeline)?.Activities ?? []);

        output.WriteLine("activity search:");
        var fetcher = sources.ActivityFetchers[sourceTypeName];
        // The fetcher gets day numbers: with from on day 10 and to on day 12 it is asked for days
        // 10 through 11. A failure is reported and prints as no activities.
        Print(Try("activity search failed", () => fetcher.Enumerate(timeline, Day(from), Day(to) - 1, "", default).ToArray()) ?? []);
    }

    private void Print(IEnumerable<Activity> activities)
    {
        // Sorts by start, then by name, so the output is stable; times use the invariant culture,
        // and the end shows only hours and minutes.
        foreach (var a in activities.OrderBy(a => a.StartTime).ThenBy(a => a.DisplayName))
            output.WriteLine($"{a.StartTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)} - {a.EndTime.ToString("HH:mm", CultureInfo.InvariantCulture)} | {a.Group?.DisplayName} | {a.DisplayName}");
    }

    /// <summary>The host's day number of a date: days since 2000-01-01.</summary>
    private static int Day(DateTime date) => (int)(date.Date - FirstDay).TotalDays;

    /// <summary>
    /// Uses the first public constructor that reflection lists and asks resolve for each
    /// parameter's type in parameter order; a type with no public constructor makes the index
    /// throw.
    /// </summary>
    private static object Create(Type type, Func<Type, object> resolve) =>
        Activator.CreateInstance(type, type.GetConstructors()[0].GetParameters().Select(p => resolve(p.ParameterType)).ToArray())!;

    /// <summary>
    /// A Func&lt;T&gt; parameter gets a delegate, made by Factory&lt;T&gt;, that resolves T each
    /// time it is called rather than at construction. Any other type must be registered, or
    /// GetRequiredService throws and the caller's Try reports it.
    /// </summary>
    private object Resolve(Type type) =>
        type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Func<>)
            ? typeof(PluginHost).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Static)!
                .MakeGenericMethod(type.GenericTypeArguments).Invoke(null, [Services])!
            : Services.GetRequiredService(type);

    /// <summary>
    /// Resolve finds this method by name through reflection, so it must stay a non-public static
    /// method with this name.
    /// </summary>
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
            // Where some types fail to load, Types holds null in their places; OfType keeps only
            // the types that loaded.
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
            // Only the innermost exception's message is written. The result is default, null for
            // reference types, which the callers treat as no answer.
            errors.WriteLine($"{what}: {ex.GetBaseException().Message}");
            return default;
        }
    }

    /// <summary>
    /// Wraps the action as a function returning null so that both overloads share one catch.
    /// </summary>
    private void Try(string what, Action action) => Try<object?>(what, () => { action(); return null; });
}
