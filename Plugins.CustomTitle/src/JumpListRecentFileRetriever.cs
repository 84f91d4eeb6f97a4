/*
 * Finds the full path of a recently used file from the Windows jump list files under the user's
 * AutomaticDestinations folder, given only its file name and the id of the process showing it.
 * Jump list files are parsed into a cache keyed by their name without extension, and that name
 * also serves as the application id. A file is re-read only when its write time moves past the
 * cached one, and lists not written within seven days of today are dropped. A second cache maps
 * each process id to the application id whose list last answered, so later lookups for that
 * process read one file before falling back to all of them.
 */
using System.IO;
using System.Text;
using Environment = System.Environment;
using Exception = System.Exception;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.TimeProviders;

namespace Plugins.CustomTitle;

public class JumpListRecentFileRetriever
{
    /// <summary>
    /// Only changed through SetIsEnabled; nothing in this class reads it.
    /// </summary>
    public bool IsEnabled { get; private set; }

    /// <summary>
    /// How old a jump list file's write time may be before it is skipped on scanning and evicted
    /// from _items.
    /// </summary>
    private readonly TimeSpan _jumpListRecency;
    /// <summary>
    /// Window, counted back from DateTime.Now, within which a match counts as used lately and the
    /// result is definite.
    /// </summary>
    private readonly TimeSpan InterpretLastUseUtcLikeLocalTime;
    /// <summary>
    /// Application ids that are never remembered for a process and whose files are left out of
    /// folder scans.
    /// </summary>
    private readonly string[] IgnoreProcessIdApplicationIds;
    /// <summary>
    /// Parsed jump lists keyed by file name without extension; each entry's ApplicationId holds
    /// that same key, which the eviction step relies on.
    /// </summary>
    private readonly Dictionary<string, RecentFileEntry> _items;
    /// <summary>
    /// Remembers, per process id, the application id whose jump list last yielded a match.
    /// </summary>
    private readonly LruCache<int, string> _processIdApplicationIdCache;
    
    public void SetIsEnabled(bool enabled) => IsEnabled = enabled;

    public JumpListRecentFileRetriever()
    {
        _jumpListRecency = TimeSpan.FromDays(7);
        InterpretLastUseUtcLikeLocalTime = TimeSpan.FromHours(7);
        IgnoreProcessIdApplicationIds =
        [
            "Microsoft.Windows.Explorer",
            "Microsoft.Windows.Cortana.CortanaUI",
        ];
        _items = [];
        _processIdApplicationIdCache = new LruCache<int, string>(20, TimeSpan.FromHours(1));
    }

    /// <summary>
    /// The path of the recent file named <paramref name="documentGroup"/>: from the jump list that the process is known
    /// to write, else from all recent jump lists, remembering for the process the one that answers. Definite where no
    /// file is found or the file was used lately; one used earlier may yet give way to the file being opened.
    /// </summary>
    public (string? path, bool isDefinite) GetRecentFilePathDocument(string documentGroup, int processId)
    {
        // Null when the process has no remembered id or its list has since been evicted, which
        // sends the search to every list.
        var entry = GetEntryForProcess(processId);
        var (applicationId, path, timestampLocal) = entry != null
            ? FindInJumpList(entry, documentGroup)
            : FindInAllJumpLists(documentGroup);
        if (path == null)
        {
            return (null, true);
        }

        if (!IgnoreProcessIdApplicationIds.Contains(applicationId))
        {
            // Stored even when the match came from the full scan, so the next call for this
            // process reads only that one list first.
            _processIdApplicationIdCache[processId] = applicationId;
        }

        // Jump lists keep UTC times, but some applications write their local time: read like local time, a use within
        // this much of now counts as lately.
        return (path, timestampLocal >= DateTime.Now - InterpretLastUseUtcLikeLocalTime);
    }

    private (string applicationId, string? path, DateTime? timestampLocal) FindInAllJumpLists(string searchPath)
    {
        UpdateIfNeeded();
        return FindMostRecent(searchPath, _items.Values.ToArray());
    }

    private (string applicationId, string? path, DateTime? timestampLocal) FindInJumpList(RecentFileEntry item, string searchPath)
    {
        // Only this list's file is checked for changes here; the folder is scanned only if the
        // fallback runs.
        UpdateIfNeeded(item);

        var result = FindMostRecent(searchPath, item);
        if (result.path != null)
        {
            return result;
        }

        return FindInAllJumpLists(searchPath);
    }

    private RecentFileEntry? GetEntryForProcess(int processId)
    {
        var applicationId = _processIdApplicationIdCache.GetValueOrDefault(processId);
        if (applicationId == null)
        {
            return null;
        }

        return _items.GetValueOrDefault(applicationId);
    }

    private (string applicationId, string? path, DateTime? timestampLocal) FindMostRecent(string searchPath, params RecentFileEntry[] entries)
    {
        // Entries from all given lists are pooled so the newest use wins across applications.
        var match = entries
            .SelectMany(entry => entry.JumpEntries.Select(jumpEntry => new { JumpEntry = jumpEntry, entry.ApplicationId }))
            .Where(x => x.JumpEntry.Path.Contains(searchPath, StringComparison.OrdinalIgnoreCase))
            .Select(x =>
            {
                // A path that Path.GetFileName rejects drops that entry instead of failing the
                // whole lookup.
                try
                {
                    return new { FilePath = x.JumpEntry.Path, FileName = Path.GetFileName(x.JumpEntry.Path), LastUsedUtc = x.JumpEntry.LastUsedUtc, x.ApplicationId };
                }
                catch (Exception)
                {
                    return null;
                }
            })
            .Where(x => x != null)
            .OrderByDescending(x => x!.LastUsedUtc)
            .ToArray()
            .FirstOrDefault(x => IsPathUnder(x!.FileName, searchPath));

        // No match gives all three values null; callers test path before using the rest.
        return (match?.ApplicationId!, match?.FilePath, match?.LastUsedUtc);
    }
    
    private void UpdateIfNeeded(RecentFileEntry? specificCacheItem = null)
    {
        // With a specific entry only its one file is examined; otherwise the whole folder is
        // listed.
        FileCandidate[] allRecentJumpListFiles = GetAllRecentJumpListFiles(path: specificCacheItem?.JumpListPath);

        foreach (var jumpListFile in allRecentJumpListFiles)
        {
            var cached = _items.GetValueOrDefault(jumpListFile.FileName);
            // LastUsed holds the file's write time from when it was last read, so an unchanged
            // file is not parsed again.
            if (cached != null && jumpListFile.LastWrite <= cached.LastUsed)
            {
                continue;
            }
            
            // Replaces any older entry wholesale; an unreadable file is stored with no entries and
            // its write time, so it is retried only after it changes.
            _items[jumpListFile.FileName] = new(jumpListFile.FileName, jumpListFile.FullPath, ReadJumpListRelaxed(jumpListFile.FullPath), jumpListFile.LastWrite);
        }

        // Runs after either kind of update, so a single-file check can still evict other stale
        // lists. Removal by ApplicationId works because it equals the dictionary key.
        var expired = _items.Values.Where(x => x.LastUsed < Clock.System.DateTimeToday().Subtract(_jumpListRecency)).Select(x => x.ApplicationId).ToArray();
        foreach (var item in expired)
        {
            _items.Remove(item);
        }
    }

    private FileCandidate[] GetAllRecentJumpListFiles(string? path)
    {
        switch (path)
        {
            case not null:
            {
                var info = new FileInfo(path);
                var item = FileCandidate.Create(path, info.LastWriteTime);
                return [item];
            }
            default:
            {
                var user = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                var folder = new DirectoryInfo(Path.Combine(user, @"AppData\Roaming\Microsoft\Windows\Recent\AutomaticDestinations"));
                // Files written before the cutoff or named after an ignored application id never
                // reach the cache.
                return folder.GetFiles("*.*automaticdestinations-ms").Select(x => FileCandidate.Create(x.FullName , x.LastWriteTime)).Where(x => x.LastWrite > Clock.System.DateTimeToday().Subtract(_jumpListRecency) && !IgnoreProcessIdApplicationIds.Contains(x.FileName)).ToArray();
            }
        }
    }

    /// <summary>
    /// True when path equals root or is a direct child of it, both compared ignoring case; null or
    /// empty paths give false.
    /// </summary>
    internal static bool IsPathUnder(string path, string root)
    {
        if (path == null || path == string.Empty)
        {
            return false;
        }

        if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var subDirectory = path.Substring(root.Length);
        // For root C:\A, C:\A\b.txt leaves \b.txt with one backslash at index 0 and passes;
        // C:\A\b\c leaves \b\c with backslashes at 0 and 2 and fails; C:\AB leaves B and fails.
        if ((!subDirectory.StartsWith("\\") || subDirectory.LastIndexOf('\\') != subDirectory.IndexOf('\\')) && subDirectory != string.Empty)
        {
            return false;
        }

        return true;
    }

    private static JumpListEntry[] ReadJumpListRelaxed(string path)
    {
        try
        {
            return JumpListReader.Read(path);
        }
        catch (Exception ex)
        {
            // Any read failure is logged and treated as an empty list so one bad file cannot break
            // a lookup.
            ApplicationLog.WriteInfo("Unable to read '{0}': {1}", path, ex.Message);
            return [];
        }
    }

    /// <summary>
    /// Cached contents of one jump list file, with value equality over its type, id, path, entry
    /// array and write time.
    /// </summary>
    private class RecentFileEntry : IEquatable<RecentFileEntry>
    {
        private string _applicationId;
        private string _jumpListPath;
        private JumpListEntry[] _jumpEntries;
        private DateTime _lastUsed;

        public RecentFileEntry(string applicationId, string jumpListPath, JumpListEntry[] jumpEntries, DateTime lastUsed)
        {
            _applicationId = applicationId;
            _jumpListPath = jumpListPath;
            _jumpEntries = jumpEntries;
            _lastUsed = lastUsed;
        }

        /// <summary>
        /// Compared in Equals and mixed into the hash, so instances of different derived types are
        /// never equal.
        /// </summary>
        protected virtual Type EntryType
        {
            get { return typeof(RecentFileEntry); }
        }
        
        public string ApplicationId
        {
            get { return this._applicationId; }
            init { _applicationId = value; }
        }

        public string JumpListPath
        {
            get { return this._jumpListPath; }
            init { _jumpListPath = value; }
        }

        public JumpListEntry[] JumpEntries
        {
            get { return _jumpEntries; }
            init { _jumpEntries = value; }
        }

        public DateTime LastUsed
        {
            get { return this._lastUsed; }
            init { _lastUsed = value; }
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("JumpListCacheItem");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append($"ApplicationId = {ApplicationId}");
            builder.Append(", ");
            builder.Append($"JumpListPath = {JumpListPath}");
            builder.Append(", ");
            builder.Append($"JumpList = {JumpEntries}");
            builder.Append(", ");
            builder.Append($"Timestamp = {LastUsed.ToString()}");
            return true;
        }

        public static bool operator !=(RecentFileEntry left, RecentFileEntry right)
        {
            return !(left == right);
        }

        public static bool operator ==(RecentFileEntry left, RecentFileEntry right)
        {
            // Identical references, including two nulls, are equal; a null left operand against a
            // non-null right gives false.
            if ((object) left != (object) right)
                return left?.Equals(right) == true;
            return true;
        }

        public override int GetHashCode()
        {
            // Built from the same fields Equals compares, so equal entries hash alike; the
            // multiplications wrap on overflow in the default unchecked context.
            return (((EqualityComparer<Type>.Default.GetHashCode(this.EntryType) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._applicationId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._jumpListPath)) * -1521134295 + EqualityComparer<JumpListEntry[]>.Default.GetHashCode(this._jumpEntries)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(this._lastUsed);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as RecentFileEntry);
        }

        public virtual bool Equals(RecentFileEntry other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return this.EntryType == other.EntryType
                && EqualityComparer<string>.Default.Equals(this._applicationId, other._applicationId)
                && EqualityComparer<string>.Default.Equals(this._jumpListPath, other._jumpListPath)
                && EqualityComparer<JumpListEntry[]>.Default.Equals(this._jumpEntries, other._jumpEntries)
                && EqualityComparer<DateTime>.Default.Equals(this._lastUsed, other._lastUsed);
        }

        public virtual RecentFileEntry Clone()
        {
            // The copy shares the same JumpEntries array as the original.
            return new RecentFileEntry(this);
        }

        protected RecentFileEntry(RecentFileEntry original)
        {
            this._applicationId = original._applicationId;
            this._jumpListPath = original._jumpListPath;
            this._jumpEntries = original._jumpEntries;
            this._lastUsed = original._lastUsed;
        }

        public void Deconstruct(out string applicationId, out string jumpListPath, out JumpListEntry[] jumpEntries, out DateTime lastUsed)
        {
            applicationId = this.ApplicationId;
            jumpListPath = this.JumpListPath;
            jumpEntries = this.JumpEntries;
            lastUsed = this.LastUsed;
        }
    }

    /// <summary>
    /// A jump list file found on disk, with its name without extension used as the cache key and
    /// application id.
    /// </summary>
    internal class FileCandidate
    {
        private readonly string _fullPath;

        public string FullPath
        {
            get { return this._fullPath; }
        }

        public string FileName
        {
            get { return this._fileName; }
        }

        public DateTime LastWrite
        {
            get { return this._lastWrite; }
        }

        private readonly string _fileName;

        private readonly DateTime _lastWrite;

        public FileCandidate(string fullPath, string fileName, DateTime lastWrite)
        {
            _fullPath = fullPath;
            _fileName = fileName;
            _lastWrite = lastWrite;
        }

        public static FileCandidate Create(string path, DateTime lastWrite)
        {
            // For C:\x\abc.automaticDestinations-ms this gives abc.
            string fileName = System.IO.Path.GetFileNameWithoutExtension(path);
            
            return new FileCandidate(path, fileName, lastWrite);
        }
    }
}
