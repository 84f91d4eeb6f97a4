/*
 * Loads a compound file held in a byte array and returns its whole DestList stream. The bytes are
 * written at offset 0 into in-memory lock bytes, and a storage is opened on them. The stream is
 * then opened by name, sized with Stat and read in one call. A storage without that stream gives
 * an empty array. Any other COM failure propagates once the finally block has released every COM
 * object created so far.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Plugins.CustomTitle;

public static partial class JumpListReader
{
    private const string DestListStreamName = "DestList";

    // STATFLAG_NONAME: Stat leaves out the stream's name.
    private const int StatFlagNoName = 1;

    /// <summary>
    ///  The bytes of the <c>DestList</c> stream of a compound file (Windows only); empty where it has none.
    /// </summary>
    private static byte[] ReadDestListStream(byte[] packageBytes)
    {
        var lockBytes = CreateILockBytesOnHGlobal(0, true);
        IStorage? storage = null;
        IStream? stream = null;
        try
        {
            lockBytes.WriteAt(0, packageBytes, (uint)packageBytes.Length, out _);
            storage = StgOpenStorageOnILockBytes(lockBytes, 0, StgmReadShareExclusive, 0, 0);
            try
            {
                stream = storage.OpenStream(DestListStreamName, 0, StgmReadShareExclusive, 0);
            }
            catch (COMException ex) when (ex.HResult == StgEFileNotFound)
            {
                return [];
            }

            stream.Stat(out var stat, StatFlagNoName);
            var bytes = new byte[stat.cbSize];
            stream.Read(bytes, bytes.Length, 0);
            return bytes;
        }
        finally
        {
            // Releases the stream first, then the storage, then the lock bytes; entries still
            // null, as when opening the stream failed, are skipped.
            foreach (var comObject in new object?[] { stream, storage, lockBytes })
            {
                if (comObject != null)
                    Marshal.ReleaseComObject(comObject);
            }
        }
    }
}
