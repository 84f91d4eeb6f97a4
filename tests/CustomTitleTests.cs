/*
 * Tests the custom-title plug-in's failure reporting by the host, its DestList parsing in both
 * layouts, its root-path check and its rules-file watcher.
 */
using System.Buffers.Binary;
using System.Text;
using Plugins.CustomTitle;

namespace Tests;

public class CustomTitleTests
{
    [Fact]
    public void HostReportsThePluginAndItsRetrieverThatCantReadTheirHiddenNamesAndGoesOn()
    {
        var writer = new StringWriter();
        new Example.PluginHost(writer, writer).Window(HostRun.Desktop, 10);
        var output = writer.ToString();

        Assert.Contains("plug-in CustomTitlePlugin not started:", output);
        Assert.Contains("document retriever CustomTitleRetreiver failed:", output);
        Assert.Contains("document: none", output);
    }

    /// <summary>A DestList stream: the 32-byte header, then a block an entry.</summary>
    private static byte[] DestList(bool uwp, params (string Path, long FileTime)[] entries)
    {
        // In a block, the file time sits at offset 100. At the path-length offset come a UInt16
        // count of UTF-16 characters and then the path. The non-UWP layout adds 4 trailing bytes,
        // so C:\b.txt without UWP takes 128 + 2 + 16 + 4 = 150 bytes.
        var pathLength = uwp ? 112 : 128;
        var bytes = new List<byte>(new byte[32]);
        // The first header Int32 is 1 for the UWP layout and 4 otherwise, and the other 28 header
        // bytes stay zero.
        BinaryPrimitives.WriteInt32LittleEndian(System.Runtime.InteropServices.CollectionsMarshal.AsSpan(bytes), uwp ? 1 : 4);
        foreach (var (path, fileTime) in entries)
        {
            var block = new byte[pathLength + 2 + path.Length * 2 + (uwp ? 0 : 4)];
            BinaryPrimitives.WriteInt64LittleEndian(block.AsSpan(100), fileTime);
            BinaryPrimitives.WriteUInt16LittleEndian(block.AsSpan(pathLength), (ushort)path.Length);
            Encoding.Unicode.GetBytes(path).CopyTo(block, pathLength + 2);
            bytes.AddRange(block);
        }

        return bytes.ToArray();
    }

    [Fact]
    public void DestListEntriesAreReadInBothLayouts()
    {
        var used = new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc);
        foreach (var uwp in new[] { true, false })
        {
            // A real time round-trips through ToFileTimeUtc, while a file time of long.MaxValue is
            // expected to come back as DateTime.MinValue.
            Assert.Equal(
                [new JumpListEntry(@"C:\docs\a.txt", used), new JumpListEntry(@"C:\b.txt", DateTime.MinValue)],
                JumpListReader.ParseDestList(DestList(uwp, (@"C:\docs\a.txt", used.ToFileTimeUtc()), (@"C:\b.txt", long.MaxValue))));
        }
    }

    [Fact]
    public void DestListBlockRunningPastTheEndIsLeftOut()
    {
        var bytes = DestList(false, (@"C:\a.txt", 0), (@"C:\b.txt", 0));

        // Cutting 3 of the last block's 4 trailing bytes makes the second block run past the end,
        // so only the first entry is read.
        Assert.Equal([@"C:\a.txt"], JumpListReader.ParseDestList(bytes[..^3]).Select(e => e.Path));
    }

    [Fact]
    public void PathIsUnderRootWhereItIsTheRootOrAFileDirectlyInIt()
    {
        // Case is ignored, and only the root itself or a file directly inside it counts. A file in
        // a subfolder, a sibling that shares the prefix and an empty path do not.
        Assert.True(JumpListRecentFileRetriever.IsPathUnder(@"C:\docs", @"C:\docs"));
        Assert.True(JumpListRecentFileRetriever.IsPathUnder(@"C:\Docs\a.txt", @"c:\docs"));
        Assert.False(JumpListRecentFileRetriever.IsPathUnder(@"C:\docs\sub\a.txt", @"C:\docs"));
        Assert.False(JumpListRecentFileRetriever.IsPathUnder(@"C:\docs2", @"C:\docs"));
        Assert.False(JumpListRecentFileRetriever.IsPathUnder("", @"C:\docs"));
    }

    [Fact]
    public void WatcherRaisesChangedWhenTheFileIsWrittenAndWhenItsFolderIsRenamed()
    {
        var folder = Path.Combine(Directory.CreateTempSubdirectory().FullName, "rules");
        var file = Path.Combine(folder, "rules.txt");
        Directory.CreateDirectory(folder);
        File.WriteAllText(file, "");
        var watcher = new CustomTitleFileWatcher(file);
        var changed = new SemaphoreSlim(0);
        watcher.Changed += (_, _) => changed.Release();
        watcher.Start();

        File.WriteAllText(file, "brave\t(.*) - Brave");
        Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
        // Drains any further Changed events from the one write, so the next wait can only be
        // satisfied by the rename.
        while (changed.Wait(TimeSpan.FromMilliseconds(500)))
        {
        }

        Directory.Move(folder, folder + "-old");
        Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
        watcher.Stop();
    }
}
