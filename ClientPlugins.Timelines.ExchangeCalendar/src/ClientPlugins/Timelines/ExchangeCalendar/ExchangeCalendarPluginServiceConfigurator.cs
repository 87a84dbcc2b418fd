/*
 * Registers the calendar plugin's services with the dependency injection container; all of them
 * are shared single instances except the source wizard view model.
 */
using ManicTime;
using Microsoft.Extensions.DependencyInjection;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<Office365CalendarService>();
            services.AddSingleton<DataAccessApi>();
            services.AddSingleton<Office365Credentials>();
            // As a singleton, its serialized token cache field is shared by every consumer.
            services.AddSingleton<Office365Authentication>();
            services.AddSingleton<ExchangeCalendarDayViewLoader>();
            services.AddSingleton<ExchangeCalendarActivityFetcher>();
            services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
        }
    }
}
