/*
 * Raises Changed whenever one target file is created, changed, deleted or renamed, or when a
 * directory rename affects it. Start watches the parent of the target's directory with
 * subdirectories included, so the target directory can appear, vanish or be renamed without losing
 * the watch. One watcher filters by file name, and Handler keeps only events whose full path
 * matches the target, ignoring case; a second watcher reports directory renames. Start, Stop and
 * Handler share one lock, and Start tears down earlier watchers before creating new ones.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.CustomTitle
{
    public class CustomTitleFileWatcher
    {
        private readonly object _sync = new object();

        private FileSystemWatcher _fswFilename;
        private FileSystemWatcher _fswDirectory;

        private readonly string _fullPathTarget;
        private readonly string _fileName;

        private readonly string _targetDirectory;
        private readonly string _directoryContainingTargetDirectory;

        /// <summary>
        /// Initialised with an empty delegate so OnChanged can invoke it even when nobody has
        /// subscribed.
        /// </summary>
        public event EventHandler Changed = delegate { };

        /// <summary>
        /// For C:\a\b\title.txt this gives file name title.txt, target directory C:\a\b and watched
        /// root C:\a.
        /// </summary>
        public CustomTitleFileWatcher(string path)
        {
            this._fullPathTarget = path;

            this._fileName = Path.GetFileName(path);

            this._targetDirectory = Path.GetDirectoryName(path);

            this._directoryContainingTargetDirectory = Path.GetDirectoryName(this._targetDirectory);
        }

        public void Start()
        {
            lock (this._sync)
            {
                // The lock is reentrant, so Stop can take it again here; this disposes any
                // watchers left from a previous Start.
                this.Stop();

                try
                {
                    // Directory watcher must be started first to detect when the first CustomTitle file will be created
                    this._fswDirectory = new FileSystemWatcher(this._directoryContainingTargetDirectory);

                    this._fswDirectory.Renamed += this.DirectoryRenamedHandler;
                    this._fswDirectory.IncludeSubdirectories = true;

                    this._fswDirectory.EnableRaisingEvents = true;

                    this._fswFilename = new FileSystemWatcher(this._directoryContainingTargetDirectory, this._fileName);

                    this._fswFilename.Changed += this.Handler;
                    this._fswFilename.Created += this.Handler;
                    this._fswFilename.Deleted += this.Handler;
                    this._fswFilename.Renamed += this.Handler;
                    this._fswFilename.IncludeSubdirectories = true;

                    this._fswFilename.EnableRaisingEvents = true;
                }
                catch (Exception e)
                {
                    // Failures such as a watched root that does not exist are logged and not
                    // rethrown, so Start returns normally.
                    ApplicationLog.WriteError(e);
                }
            }
        }



        public void Stop()
        {
            lock (this._sync)
            {
                if (this._fswFilename != null)
                {
                    this._fswFilename.EnableRaisingEvents = false;

                    this._fswFilename.Changed -= this.Handler;
                    this._fswFilename.Created -= this.Handler;
                    this._fswFilename.Deleted -= this.Handler;
                    this._fswFilename.Renamed -= this.Handler;

                    this._fswFilename.Dispose();
                    this._fswFilename = null;
                }

                if (this._fswDirectory != null)
                {
                    this._fswDirectory.EnableRaisingEvents = false;

                    this._fswDirectory.Renamed -= this.DirectoryRenamedHandler;

                    this._fswDirectory.Dispose();
                    this._fswDirectory = null;
                }
            }

        }

        private void Handler(object sender, FileSystemEventArgs args)
        {
            lock (this._sync)
            {
                // A null watcher means Stop has run, so events that still arrive afterwards are
                // dropped.
                if (this._fswFilename != null)
                {
                    // The name filter also matches same-named files in other subdirectories of the
                    // root, and this full-path check excludes them.
                    if (string.Compare(args.FullPath, this._fullPathTarget, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        this.OnChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Fires for three renames: the target directory renamed away while the file exists under
        /// its new name, a directory renamed to the target directory's path with the file inside,
        /// or the target file itself renamed away. Unlike Handler, it takes no lock.
        /// </summary>
        private void DirectoryRenamedHandler(object sender, RenamedEventArgs args)
        {
            if (string.Compare(args.OldFullPath, this._targetDirectory, StringComparison.InvariantCultureIgnoreCase) == 0 && File.Exists(Path.Combine(args.FullPath, this._fileName)) ||
                string.Compare(args.FullPath, this._targetDirectory, StringComparison.InvariantCultureIgnoreCase) == 0 && File.Exists(Path.Combine(args.FullPath, this._fileName)) ||
                string.Compare(args.OldFullPath, this._fullPathTarget, StringComparison.InvariantCultureIgnoreCase) == 0
                )
            {
                this.OnChanged();
            }
        }

        private void OnChanged()
        {
            this.Changed(this, EventArgs.Empty);
        }


    }
}
