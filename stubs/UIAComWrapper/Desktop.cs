// Replacement of the desktop that the UI Automation wrapper reads: the windows of a desktop file (see README),
// each element named by its control type, its attributes giving its properties.
using System.Xml.Linq;

namespace UIAComWrapper;

public static class Desktop
{
    private static XElement root = new("Desktop");

    internal static XElement Root => root;

    public static void Load(string path) => root = XElement.Load(path);

    /// <summary>The <c>Window</c> element of the handle, or null.</summary>
    public static XElement? FindWindow(nint handle) =>
        root.Elements("Window").FirstOrDefault(window => (long?)window.Attribute("Handle") == handle);

    /// <summary>The window's text, as the system's window-text call gives it: its Text, else its Name.</summary>
    public static string? GetWindowText(nint handle) =>
        FindWindow(handle) is { } window ? (string?)window.Attribute("Text") ?? (string?)window.Attribute("Name") : null;
}
