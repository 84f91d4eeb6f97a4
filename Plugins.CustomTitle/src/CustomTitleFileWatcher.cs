/*
 * Raises one Changed event whenever a single file may have changed, including when the folder that
 * holds it is renamed. Start builds two FileSystemWatcher instances rooted one level above the
 * file's folder. The first is filtered on the file name, and the second sees every rename below
 * that parent. Both handlers narrow these raw events down to the watched path before raising
 * Changed. Start, Stop and the file handler share one lock, and Start may be called again to
 * rebuild both watchers.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.CustomTitle
{
    public class CustomTitleFileWatcher
    {
        private readonly object _lock = new object();
        private FileSystemWatcher _watcher;
        private FileSystemWatcher _folderWatcher;
        private readonly string _path;
        private readonly string _fileName;
        private readonly string _folderPath;
        private readonly string _folderParentPath;

        /// <summary>
        /// Starts with an empty handler, so raising the event never needs a null check.
        /// </summary>
        public event EventHandler Changed = delegate { };

        public CustomTitleFileWatcher(string path)
        {
            _path = path;
            _fileName = Path.GetFileName(path);
            _folderPath = Path.GetDirectoryName(path);
            // Watching from this grandparent lets renames of the file's own folder be seen. For a
            // path with no such level this is null, so Start throws inside its try and only logs.
            _folderParentPath = Path.GetDirectoryName(_folderPath);
        }

        public void Start()
        {
            lock (_lock)
            {
                // Removes any earlier watchers so repeated Start calls never stack handlers. The
                // nested lock is reentrant on the same thread.
                Stop();
                try
                {
                    _watcher = new FileSystemWatcher(_folderParentPath, _fileName);
                    _folderWatcher = new FileSystemWatcher(_folderParentPath);
                    // Subdirectories are included so the file is seen inside its folder. Files
                    // with the same name elsewhere are filtered out in OnChanged.
                    _watcher.IncludeSubdirectories = true;
                    _watcher.EnableRaisingEvents = true;
                    _watcher.Changed += OnChanged;
                    _watcher.Created += OnChanged;
                    _watcher.Deleted += OnChanged;
                    _watcher.Renamed += OnChanged;

                    _folderWatcher.IncludeSubdirectories = true;
                    _folderWatcher.EnableRaisingEvents = true;
                    _folderWatcher.Renamed += OnFolderChanged;
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_watcher != null)
                {
                    _watcher.EnableRaisingEvents = false;
                    _watcher.Changed -= OnChanged;
                    _watcher.Created -= OnChanged;
                    _watcher.Deleted -= OnChanged;
                    _watcher.Renamed -= OnChanged;
                    _watcher.Dispose();
                    _watcher = null;
                }

                if (_folderWatcher != null)
                {
                    _folderWatcher.EnableRaisingEvents = false;
                    _folderWatcher.Renamed -= OnFolderChanged;
                    _folderWatcher.Dispose();
                    _folderWatcher = null;
                }
            }
        }

        private void OnChanged(object source, FileSystemEventArgs e)
        {
            lock (_lock)
            {
                // Events queued before Stop can still arrive, and a null watcher means they are
                // ignored.
                if (_watcher == null)
                    return;

                if (string.Compare(e.FullPath, _path, StringComparison.OrdinalIgnoreCase) == 0)
                    OnChanged();
            }
        }

        private void OnFolderChanged(object source, RenamedEventArgs e)
        {
            // Fires when the folder is renamed away and still holds the file, when a folder
            // holding the file is renamed into the watched folder path, or when the file itself is
            // renamed away.
            if (string.Compare(e.OldFullPath, _folderPath, StringComparison.OrdinalIgnoreCase) == 0 &&
                File.Exists(Path.Combine(e.FullPath, _fileName)))
                OnChanged();
            else if (string.Compare(e.FullPath, _folderPath, StringComparison.OrdinalIgnoreCase) == 0 &&
                     File.Exists(Path.Combine(e.FullPath, _fileName)))
                OnChanged();
            else if (string.Compare(e.OldFullPath, _path, StringComparison.OrdinalIgnoreCase) == 0)
                OnChanged();
        }

        private void OnChanged()
        {
            Changed(this, EventArgs.Empty);
        }
    }

}
