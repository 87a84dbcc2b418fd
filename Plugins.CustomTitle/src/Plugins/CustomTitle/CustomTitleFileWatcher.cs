/*
 * Raises Changed when one file changes, even if the file or its folder is renamed. Start builds
 * two FileSystemWatcher instances rooted at the folder above the file's folder, with subfolders
 * included. One, filtered by file name, reports changes, creations, deletions and renames; the
 * other reports every rename, so that moving the folder is noticed. Their handlers run on watcher
 * threads and call RaiseChanged once a path matches.
 */
using System;
using System.IO;
using System.Threading;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.CustomTitle;

public class CustomTitleFileWatcher
{
    private readonly object lockObject;

    private EventHandler? changedHandler;

    private FileSystemWatcher? fileWatcher;

    private FileSystemWatcher? directoryWatcher;

    private readonly string filePath;

    private readonly string fileName;

    private readonly string directoryPath;

    private readonly string parentDirectoryPath;

	/// <summary>
	/// Each accessor retries Combine or Remove until CompareExchange finds the field unchanged
	/// since it was read, so concurrent subscribers never overwrite each other.
	/// </summary>
	public event EventHandler Changed
    {
		add
		{
			EventHandler eventHandler;
			EventHandler eventHandler2 = changedHandler;
			do
			{
				eventHandler = eventHandler2;
				eventHandler2 = Interlocked.CompareExchange(ref changedHandler, (EventHandler)Delegate.Combine(eventHandler, value), eventHandler2);
			}
			while (eventHandler2 != eventHandler);
		}
		remove
		{
			EventHandler eventHandler;
			EventHandler eventHandler2 = changedHandler;
			do
			{
				eventHandler = eventHandler2;
				eventHandler2 = Interlocked.CompareExchange(ref changedHandler, (EventHandler)Delegate.Remove(eventHandler, value), eventHandler2);
			}
			while (eventHandler2 != eventHandler);
		}
    }

	public CustomTitleFileWatcher(string path)
    {
        this.lockObject = new();
        // Callers can't remove this no-op delegate because they never hold it, so RaiseChanged
        // invokes the field without a null check.
        this.changedHandler = delegate
        {
        };
        this.filePath = path;
        this.fileName = Path.GetFileName(path);
        this.directoryPath = Path.GetDirectoryName(path);
        // For C:\A\B\title.txt this gives title.txt, C:\A\B and C:\A. For a file in a drive root
        // the parent is null, and Start's watcher construction throws and is logged.
        this.parentDirectoryPath = Path.GetDirectoryName(this.directoryPath);
    }

    public void Start()
	{
		lock (this.lockObject)
		{
			try
			{
				// Start calls Stop first, so a repeated Start replaces the old watchers. Monitor
				// locks are reentrant, so this nested lock does not block.
				Stop();
				this.fileWatcher = new(this.parentDirectoryPath, this.fileName);
				this.fileWatcher.Changed += this.OnFileEvent;
				this.fileWatcher.Created += this.OnFileEvent;
				this.fileWatcher.Deleted += this.OnFileEvent;
				this.fileWatcher.Renamed += this.OnFileEvent;
				this.fileWatcher.IncludeSubdirectories = true;
				this.fileWatcher.EnableRaisingEvents = true;
				this.directoryWatcher = new(this.parentDirectoryPath);
				this.directoryWatcher.Renamed += this.OnDirectoryRenamed;
				this.directoryWatcher.IncludeSubdirectories = true;
				this.directoryWatcher.EnableRaisingEvents = true;
			}
			catch (Exception e)
			{
				ApplicationLog.WriteError(e);
			}
		}
	}

    public void Stop()
    {
        lock (this.lockObject)
		{
			if (this.fileWatcher != null)
			{
				this.fileWatcher.EnableRaisingEvents = false;
				this.fileWatcher.Changed -= this.OnFileEvent;
				this.fileWatcher.Created -= this.OnFileEvent;
				this.fileWatcher.Deleted -= this.OnFileEvent;
				this.fileWatcher.Renamed -= this.OnFileEvent;
				this.fileWatcher.Dispose();
				// A null field marks the watcher as stopped, and OnFileEvent checks it so that
				// events still queued when Stop ran are dropped.
				this.fileWatcher = null;
			}
			if (this.directoryWatcher != null)
			{
				this.directoryWatcher.EnableRaisingEvents = false;
				this.directoryWatcher.Renamed -= this.OnDirectoryRenamed;
				this.directoryWatcher.Dispose();
				this.directoryWatcher = null;
			}
		}
    }

    private void OnFileEvent(object? sender, FileSystemEventArgs e)
	{
		bool changed;
		lock (this.lockObject)
		{
			// The name filter also matches files of that name in other subfolders of the parent,
			// hence the full-path comparison, which ignores case.
			changed = this.fileWatcher != null && string.Compare(e.FullPath, this.filePath, StringComparison.OrdinalIgnoreCase) == 0;
		}

		// Raised outside the lock: a handler that takes its own lock must not wait here while
		// another thread holds that lock and calls Stop.
		if (changed)
		{
			this.RaiseChanged();
		}
	}

    private void OnDirectoryRenamed(object? sender, RenamedEventArgs e)
	{
		// Raises when the watched folder is renamed away or another folder takes its name while
		// the new path holds the file, or when the file itself is renamed away.
		if ((string.Compare(e.OldFullPath, this.directoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, this.fileName)))
			|| (string.Compare(e.FullPath, this.directoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, this.fileName)))
			|| string.Compare(e.OldFullPath, this.filePath, StringComparison.OrdinalIgnoreCase) == 0)
		{
			this.RaiseChanged();
		}
	}

    private void RaiseChanged() => this.changedHandler(this, EventArgs.Empty);
}
