/*
 * Sets up custom-title tracking and keeps its rules file in place. The constructor first applies
 * the jump-list flag from a settings snapshot. It then moves a rules file from the data directory
 * to the title retriever's local path, and writes the bundled default rules if nothing is there.
 * Last, it subscribes to later settings changes. Dispose ends that subscription and disposes the
 * title retriever.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;

namespace Plugins.CustomTitle;

[Plugin]
public class CustomTitlePlugin : IDisposable
{
	private readonly CustomTitleRetreiver _customTitleRetreiver;
	private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
	private readonly IDisposable _appSettingsSubscription;

	public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever, CustomTitleRetreiver customTitleRetreiver)
	{
		_jumpListRecentFileRetriever = jumpListRecentFileRetriever;
		_customTitleRetreiver = customTitleRetreiver;

		var settingsSnapshot = appSettings.GetSnapshot();
		ApplyAppSettings(settingsSnapshot);
		MigrateRuleFileLocationIfNeeded(
			Path.Combine(settingsSnapshot.DataDir(), "ApplicationTracking.json"),
			customTitleRetreiver.GetLocalRulesFilePath());
		CreateLocalRulesFileIfMissing(customTitleRetreiver.GetLocalRulesFilePath());

		// The subscription is kept only so Dispose can end it. Current values were already applied
		// from the snapshot above.
		_appSettingsSubscription = appSettings.SafeSubscribe(ApplyAppSettings);
	}

	private void ApplyAppSettings(IGlobalAppSettingsSnapshot settingsSnapshot)
	{
		var enabled = settingsSnapshot.Get<bool?>("jumpListRetriever.enabled");
		// A missing or null setting leaves the jump-list retriever disabled.
		_jumpListRecentFileRetriever.SetIsEnabled(enabled ?? false);
	}

	private void MigrateRuleFileLocationIfNeeded(string oldRulesFilePath, string newRulesFilePath)
	{
		try
		{
			if (!File.Exists(oldRulesFilePath)) return;

			// Remove default file from old location.
			if (File.ReadAllText(oldRulesFilePath) == Resource.DefaultRulesFile)
			{
				File.Delete(oldRulesFilePath);
				return;
			}

			// Reaching here means the old file was edited. It replaces a new-location file only if
			// that file still equals the default. A customized file at the new path is left alone.
			if (File.Exists(newRulesFilePath))
			{
				if (File.ReadAllText(newRulesFilePath) != Resource.DefaultRulesFile) return;

				File.Delete(newRulesFilePath);
				File.Move(oldRulesFilePath, newRulesFilePath);
				return;
			}

			CreateDirectoryIfMissing(newRulesFilePath);
			File.Move(oldRulesFilePath, newRulesFilePath);
		}
		catch (Exception ex)
		{
			// I/O errors are logged and swallowed so plugin construction still completes.
			ApplicationLog.WriteError(ex);
		}
	}

	private void CreateLocalRulesFileIfMissing(string newRulesFilePath)
	{
		try
		{
			// An existing file, whether moved or user-made, is never overwritten.
			if (File.Exists(newRulesFilePath)) return;

			CreateDirectoryIfMissing(newRulesFilePath);
			File.WriteAllText(newRulesFilePath, Resource.DefaultRulesFile);
			ApplicationLog.WriteInfo("Deleted default rule file from {0}", newRulesFilePath);
		}
		catch (Exception ex)
		{
			ApplicationLog.WriteError(ex);
		}
	}

	private static void CreateDirectoryIfMissing(string newRulesFilePath)
	{
		// For a root path this is null, and no directory is created.
		var rulesFileDirectory = Path.GetDirectoryName(newRulesFilePath);
		if (rulesFileDirectory != null && !Directory.Exists(rulesFileDirectory))
		{
			Directory.CreateDirectory(rulesFileDirectory);
		}
	}

	public void Dispose()
	{
		_appSettingsSubscription.Dispose();
		_customTitleRetreiver.Dispose();
	}
}
