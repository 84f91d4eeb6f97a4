/*
 * Loads a jump list file into memory and extracts the DestList stream from its compound-file
 * structure. It then decodes that stream into path and timestamp records. Read enforces a size cap
 * and buffers the whole file, hands the bytes to ReadDestListStream, and passes the result to
 * ParseDestList. ParseDestList is public and works on any span, so it can run on DestList bytes
 * obtained some other way. The P/Invoke declarations and COM interfaces at the end expose the
 * ole32 calls that open in-memory storage.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Plugins.CustomTitle;

// Reads a Windows AutomaticDestinations jump list file and returns its
// entries in DestList stream order.
//
// Shell jump lists are OLE2-structured, not a single flat file: the DestList stream
// is taken from the compound file through ole32's own ILockBytes / IStorage.

/// <summary>
///  One destination recorded in a jump list, as surfaced by the Windows shell.
/// </summary>
/// <param name="Path">The recorded filesystem path, exactly as the shell emitted it.</param>
/// <param name="LastUsedUtc">
///  When the destination was last opened, in UTC. <see cref="DateTime.MinValue"/> when the
///  stream carries no valid timestamp.
/// </param>
public record JumpListEntry(string Path, DateTime LastUsedUtc);

public static partial class JumpListReader
{
    /// <summary>
    /// Largest FILETIME that DateTime can represent; ToDateTime compares against it so
    /// FromFileTimeUtc is never given a value it would reject.
    /// </summary>
    private static readonly long MaxValidFiletime = DateTime.MaxValue.ToFileTimeUtc();

    // Largest jump list file that is read into memory.
    private const int MaxJumpListFileLength = 16 * 1024 * 1024;

    // The DestList stream begins with a 32-byte header.
    private const int DestListHeaderSize = 32;

    // Offset of the entry's last modification time (FILETIME) within a DestList entry.
    private const int LastUsedUtcOffset = 100;

    // STGM flags for opening the structured storage (objbase.h):
    // STGM_READ | STGM_SHARE_EXCLUSIVE | STGM_DIRECT.
    private const uint StgmReadShareExclusive = 0x10;

    private const int CopyLocalEntries = 1;

    private const int StgEFileNotFound = unchecked((int)0x80030002);

    /// <summary>
    ///  Reads the <c>DestList</c> stream of an <c>*-destinations-ms</c> jump list (an
    ///  OLE2 Structured Storage compound file) and returns its entries in stream order.
    /// </summary>
    /// <param name="filePath">Path to the <c>*-destinations-ms</c> file.</param>
    /// <returns>
    ///  The recorded destinations in <c>DestList</c> order. Empty when the stream carries
    ///  no recognizable entries.
    /// </returns>
    /// <exception cref="FileNotFoundException">Thrown when the jump list file does not exist.</exception>
    /// <exception cref="InvalidDataException">Thrown when the file is larger than supported.</exception>
    /// <exception cref="IOException">Thrown when the file cannot be opened for reading.</exception>
    public static JumpListEntry[] Read(string filePath)
    {
        // FileShare.ReadWrite allows the open to succeed while another process holds the file open
        // for writing.
        using var source = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        // Checking before allocating bounds the buffer size and keeps the length within int range
        // for the array below.
        if (source.Length > MaxJumpListFileLength)
        {
            throw new InvalidDataException($"Jump list file is too large: {source.Length} bytes");
        }

        var packageBytes = new byte[source.Length];
        source.ReadExactly(packageBytes);

        return ParseDestList(ReadDestListStream(packageBytes));
    }

    public static JumpListEntry[] ParseDestList(ReadOnlySpan<byte> destList)
    {
        int textLength, blockLength;
        string text;
        long lastModified;
        if (destList.Length < DestListHeaderSize)
        {
            return Array.Empty<JumpListEntry>();
        }

        // The first header field selects the layout: version 1 puts the length-prefixed path at
        // offset 112 with no trailer, while any other version uses offset 128 and a 4-byte
        // trailer.
        var isVersion1 = BinaryPrimitives.ReadInt32LittleEndian(destList) == 1;
        var pathLength = isVersion1 ? 112 : 128;
        var trailerLength = isVersion1 ? 0 : 4;
        var items = new List<JumpListEntry>();

        // The condition guarantees the 2-byte length prefix is readable. It also covers the 8
        // bytes at LastUsedUtcOffset. Each pass advances by the full block length.
        for (int i = DestListHeaderSize; destList.Length - i >= pathLength + 2; i += blockLength)
        {
            var block = destList.Slice(i);
            // The prefix counts UTF-16 characters, so it is doubled to get bytes. For example, in
            // a version 2 stream a count of 10 gives 20 bytes and a block of 128 + 2 + 20 + 4 =
            // 154.
            textLength = BinaryPrimitives.ReadUInt16LittleEndian(block.Slice(pathLength)) * 2;
            blockLength = pathLength + 2 + textLength + trailerLength;
            // A block that runs past the end of the stream stops parsing, and the entries already
            // collected are still returned.
            if (blockLength > block.Length)
            {
                break;
            }

            text = Encoding.Unicode.GetString(block.Slice(pathLength + 2, textLength));
            lastModified = BinaryPrimitives.ReadInt64LittleEndian(block.Slice(LastUsedUtcOffset));
            items.Add(new JumpListEntry(text, ToDateTime(lastModified)));
        }

        return items.ToArray();
    }

    /// <summary>
    /// Negative or out-of-range timestamps map to DateTime.MinValue instead of throwing.
    /// </summary>
    private static DateTime ToDateTime(long fileTime)
        => fileTime < 0 || fileTime > MaxValidFiletime
            ? DateTime.MinValue
            : DateTime.FromFileTimeUtc(fileTime);

    /// <summary>
    /// With PreserveSig false, a failing HRESULT becomes an exception and the out parameter becomes
    /// the return value.
    /// </summary>
    [DllImport("ole32.dll", EntryPoint = "CreateILockBytesOnHGlobal", PreserveSig = false)]
    private static extern ILockBytes CreateILockBytesOnHGlobal(
        nint hGlobal,
        [MarshalAs(UnmanagedType.Bool)] bool deleteOnRelease);

    [DllImport("ole32.dll", EntryPoint = "StgOpenStorageOnILockBytes", PreserveSig = false)]
    private static extern IStorage StgOpenStorageOnILockBytes(
        ILockBytes lockBytes,
        nint priority,
        uint mode,
        nint exclude,
        uint reserved);

    /// <summary>
    /// COM interop binds methods by vtable slot, so these members must stay in the native order.
    /// Further methods can only be appended after them.
    /// </summary>
    [ComImport]
    [Guid("0000000a-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface ILockBytes
    {
        void ReadAt(ulong offset, [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, uint count, out uint read);

        void WriteAt(ulong offset, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, uint count, out uint written);
    }

    [ComImport]
    [Guid("0000000b-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IStorage
    {
        IStream CreateStream([MarshalAs(UnmanagedType.LPWStr)] string name, uint mode, uint reserved1, uint reserved2);

        IStream OpenStream([MarshalAs(UnmanagedType.LPWStr)] string name, nint reserved1, uint mode, uint reserved2);
    }
}
