/*
 * Registers the plugin's services in the dependency container, giving one shared instance of each
 * service and a new view model for each request.
 */
using System.Text;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

// ReSharper disable once CheckNamespace
namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext) : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        // The service is built here with the plugin's content directory, so the container hands
        // out this same instance.
        services.AddSingleton<GoogleCalendarService>(new GoogleCalendarService(pluginContext.ContentDir));
        services.AddSingleton<GoogleCalendarDayViewLoader>();
        services.AddSingleton<GoogleCalendarImporter>();
        services.AddSingleton<GoogleCalendarActivityFetcher>();
        // Transient, so each add-timeline flow gets a fresh view model.
        services.AddTransient<AddGoogleCalendarTimelineViewModel>();
    }

    /// <summary>
    /// Decodes a base64 string as UTF-8 text. Input that is not valid base64 makes
    /// Convert.FromBase64String throw a FormatException.
    /// </summary>
    public static string Base64Decode(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));
}
