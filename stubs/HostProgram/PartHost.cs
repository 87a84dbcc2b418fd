// Stand-in for the host program: loads a part as the host does (configurators, [Plugin] classes,
// document retrievers and status providers) and runs the typed commands of Program.cs.
using System.Reflection;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace HostProgram;

public class PartHost
{
    public static readonly Dictionary<string, string> Parts = new()
    {
        ["001"] = "ClientPlugins.Timelines.ExchangeCalendar",
        ["002"] = "ClientPlugins.Timelines.GoogleCalendar",
        ["003"] = "ClientPlugins.Timelines.OutlookCalendar",
        ["004"] = "Plugins.Brave",
        ["005"] = "Plugins.CustomTitle",
        ["006"] = "Plugins.Socket",
    };

    public IServiceProvider Services { get; }
    public List<object> Plugins { get; } = new();
    public IDocumentRetreiver[] DocumentRetreivers { get; }
    public IApplicationStatusProvider[] StatusProviders { get; }

    /// <summary>Loads the part named by its number (001-006) or assembly name; its data lives in contentDir.</summary>
    public PartHost(string part, string contentDir)
    {
        var assembly = Assembly.Load(Parts.GetValueOrDefault(part, part));
        var types = LoadableTypes(assembly).Where(t => t is { IsClass: true, IsAbstract: false }).ToArray();
        var context = new PluginContext(Path.GetDirectoryName(assembly.Location)!, contentDir) { Spec = assembly.GetName().Name };

        var services = new ServiceCollection();
        services.AddSingleton(context);
        services.AddSingleton<ILoggerFactory>(LoggerFactory.Create(_ => { }));
        HostServices.Add(services, contentDir);
        foreach (var type in types.Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t)))
        {
            var wantsContext = type.GetConstructors().Any(c => c.GetParameters().Any(p => p.ParameterType == typeof(PluginContext)));
            var configurator = (IServiceConfigurator)(wantsContext ? Activator.CreateInstance(type, context) : Activator.CreateInstance(type))!;
            configurator.ConfigureServices(services);
        }
        // The host's container hands a Func<T> factory to a [Plugin] constructor that asks for one.
        foreach (var func in types.Where(t => t.IsDefined(typeof(PluginAttribute))).SelectMany(t => t.GetConstructors())
                     .SelectMany(c => c.GetParameters()).Select(p => p.ParameterType)
                     .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Func<>)))
            services.AddSingleton(func, sp => GetType().GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Static)!
                .MakeGenericMethod(func.GetGenericArguments()).Invoke(null, [sp])!);
        Services = services.BuildServiceProvider();

        foreach (var type in types.Where(t => t.IsDefined(typeof(PluginAttribute))))
            Plugins.Add(ActivatorUtilities.GetServiceOrCreateInstance(Services, type));

        DocumentRetreivers = Join(Services.GetServices<IDocumentRetreiver>(), types, typeof(DocumentRetreiverAttribute))
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0).ToArray();
        StatusProviders = Join(Services.GetServices<IApplicationStatusProvider>(), types, typeof(ApplicationStatusProviderAttribute)).ToArray();
    }

    /// <summary>The part's types; its WPF views cannot load here (no WPF at run time) and are left out.</summary>
    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException exception)
        {
            return exception.Types.OfType<Type>();
        }
    }

    private IEnumerable<T> Join<T>(IEnumerable<T> registered, Type[] types, Type marker) where T : class
    {
        var list = registered.ToList();
        foreach (var type in types.Where(t => t.IsDefined(marker) && typeof(T).IsAssignableFrom(t) && list.All(r => r.GetType() != t)))
            list.Add((T)ActivatorUtilities.GetServiceOrCreateInstance(Services, type));
        return list;
    }

    public DocumentInfo? GetDocument(ApplicationInfo application) =>
        DocumentRetreivers.Select(r => r.GetDocument(application)).FirstOrDefault(d => d != null);

    public ApplicationStatus? GetStatus(ActiveProcess process, nint windowHandle) =>
        StatusProviders.Select(p => p.GetApplicationStatus(process, windowHandle)).FirstOrDefault(s => s != null);

    private static Func<T> Factory<T>(IServiceProvider provider) where T : notnull =>
        () => ActivatorUtilities.GetServiceOrCreateInstance<T>(provider);
}
