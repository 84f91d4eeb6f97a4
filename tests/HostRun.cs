using System.Net;
using System.Net.Sockets;
using CalendarServer;
using Example;
using Finkit.ManicTime.Shared.AppSettings;
using Microsoft.Extensions.DependencyInjection;

// The desktop, the settings and the environment are the host's, one for the whole process: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>Starts the plug-ins through the example's host and gives back what a job printed.</summary>
public static class HostRun
{
    public static readonly string Desktop = Data("desktop.xml");

    private static readonly Lazy<CalendarDataServer> Server = new(StartServer);

    public static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

    /// <summary>What the job printed, its failures too, after what the start printed.</summary>
    public static string Run(Action<PluginHost> job)
    {
        var output = new StringWriter();
        var host = new PluginHost(output, output);
        var started = output.GetStringBuilder().Length;
        job(host);
        return output.ToString()[started..];
    }

    public static string Window(nint handle) => Run(host => host.Window(Desktop, handle));

    /// <summary>The timeline job on 2026-12-01, against the calendar stand-in server, after the host's settings are set.</summary>
    public static string[] Timeline(string timelineFile, Action<GlobalAppSettings>? settings = null)
    {
        _ = Server.Value;
        return Run(host =>
            {
                settings?.Invoke(host.Services.GetRequiredService<GlobalAppSettings>());
                host.Timeline(timelineFile, new DateTime(2026, 12, 1), new DateTime(2026, 12, 2));
            })
            .Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>A timeline file of the settings.</summary>
    public static string TimelineFile(string json)
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, json);
        return path;
    }

    /// <summary>The server on a free loopback port, the plug-ins pointed at it, and a Google token stored for the key k1.</summary>
    private static CalendarDataServer StartServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();

        var content = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(content, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-k1"),
            $$"""{"access_token":"t1","token_type":"Bearer","expires_in":3600,"refresh_token":"r1","IssuedUtc":"{{DateTime.UtcNow:o}}"}""");
        Environment.SetEnvironmentVariable("PLUGIN_CONTENT_DIR", content);
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_API_URL", prefix + "calendar/v3/");
        Environment.SetEnvironmentVariable("GRAPH_API_URL", prefix + "v1.0/");
        return new CalendarDataServer(Data("calendars.json"), prefix);
    }
}
