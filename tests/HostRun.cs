using Example;

// The desktop and the settings are the host's, one for the whole process: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>Starts the plug-ins through the example's host and gives back what a job printed.</summary>
public static class HostRun
{
    public static readonly string Desktop = Path.Combine(AppContext.BaseDirectory, "data", "desktop.xml");

    public static string Run(Action<PluginHost> job)
    {
        var output = new StringWriter();
        job(new PluginHost(output, output));
        return output.ToString();
    }

    public static string Window(nint handle) => Run(host => host.Window(Desktop, handle));
}
