/*
 * Builds one JumpListRecentFileRetriever and one CustomTitleRetreiver from the plugin's assembly
 * and content directories, and registers both as prebuilt singletons.
 */
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle
{
	public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
	{
		private readonly PluginContext _pluginContext;

		public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
		{
			_pluginContext = pluginContext;
		}

		public void ConfigureServices(IServiceCollection services)
		{
			var jumpListRecentFileRetriever = new JumpListRecentFileRetriever();

			services.AddSingleton<JumpListRecentFileRetriever>(jumpListRecentFileRetriever);
			// The title retriever gets the same jump-list instance that is registered. So the
			// plugin's enable toggling reaches the instance it uses.
			var customTitleRetreiver = new CustomTitleRetreiver(_pluginContext.AssemblyDir, _pluginContext.ContentDir, jumpListRecentFileRetriever);
			services.AddSingleton<CustomTitleRetreiver>(customTitleRetreiver);
			// The same object is registered under IDocumentRetreiver, so interface consumers share
			// the plugin's instance.
			services.AddSingleton<IDocumentRetreiver>(customTitleRetreiver);
		}
	}
}
