/*
 * Tests the Brave window job against copies of the host run's desktop file in which one window's
 * major version is changed, checking the reported page address and private status.
 */
using System.Xml.Linq;

namespace Tests;

public class BraveTests
{
    /// <summary>Runs the window job on the Brave window of the handle, set to another version.</summary>
    private static string WindowAt(nint handle, int version)
    {
        var desktop = XDocument.Load(HostRun.Desktop);
        // Only the chosen window's ProductMajorPart is rewritten, and every other window keeps its
        // values from the shared desktop file.
        desktop.Root!.Elements("Window").Single(w => (int)w.Attribute("Handle")! == handle).SetAttributeValue("ProductMajorPart", version);
        // The handle and version in the file name give every run its own temporary file.
        var path = Path.Combine(Path.GetTempPath(), $"brave-{handle}-{version}.xml");
        desktop.Save(path);
        return HostRun.Run(host => host.Window(path, handle));
    }

    [Fact]
    public void EveryVersionAnswersThePageAddress()
    {
        foreach (var version in new[] { 1, 88, 89, 91, 92, 115, 116, 141, 142, 143, 144, 145, 146, 150 })
            Assert.Contains("document: github.com | https://github.com/dotnet/runtime | Web Site", WindowAt(20, version));
        Assert.Contains("document: none", HostRun.Window(22));
    }

    [Fact]
    public void PrivateWindowsArePrivateOnBothSidesOf142()
    {
        foreach (var version in new[] { 141, 142 })
        {
            Assert.Contains("status: Active", WindowAt(20, version));
            Assert.Contains("status: Private", WindowAt(21, version));
            Assert.Contains("status: Private", WindowAt(22, version));
        }
    }
}
