using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

public class RecentFileCache
{
	private DocumentCacheEntry? _item;
	public int _retryCount;

	/// <summary>
	/// Caches the <see cref="DocumentInfo"/> against a specific <see cref="nint"/>.
	/// </summary>
	/// <param name="applicationInfo">The target application to which to cache the cached document information.</param>
	/// <param name="documentInfo">The cached document information against a specific window handle.</param>
	public void Cache(ApplicationInfo applicationInfo, DocumentInfo documentInfo)
	{
		_item = new DocumentCacheEntry(applicationInfo, documentInfo, DocumentCacheOption.SpecificWindow);
	}

	/// <summary>
	/// Retrieves the <see cref="DocumentInfo"/> and purges the cache.
	/// </summary>
	/// <param name="applicationInfo">The target application to which to retrieve the cached document information.</param>
	/// <returns>The cached document information, or null.</returns>
	public DocumentInfo? GetOrClearFromCache(ApplicationInfo applicationInfo)
	{
		if (_item is null)
			return null;

		else if (_item.MatchesApplication(applicationInfo))
			return _item.Document;

		_item = null;
		_retryCount = 0;
		return null;
	}

	/// <summary>
	/// Checks if the retry counter signifies exceeding the maximum number of retries.
	/// </summary>
	/// <param name="incrementCounter"><c>true</c> if the counter should be incremented, <c>else</c> false</param>
	public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
	{
		if (incrementCounter)
		{
			_item = null;
			_retryCount++;
		}

		return _retryCount > 5;
	}

	internal class DocumentCacheEntry : DocumentCache
	{
		public nint WindowHandle { get; set; }

		public DocumentCacheEntry(ApplicationInfo applicationInfo, DocumentInfo document, DocumentCacheOption option)
			: base(applicationInfo, document, option)
		{
			this.WindowHandle = applicationInfo.WindowHandle;
		}

		/// <summary>
		/// Checks if the cached value is up to date and matches the supplied <see cref="ApplicationInfo"/>.
		/// </summary>
		/// <param name="applicationInfo">The target application to check if the cache values matches.</param>
		/// <returns>Whether the cache is valid.</returns>
		public bool MatchesApplication(ApplicationInfo applicationInfo)
		{
			if (base.IsUpToDate())
				if (applicationInfo.WindowHandle.Equals(WindowHandle))
					return base.IsMatch(applicationInfo);

			return false;
		}
	}
}
