// Stand-in for the host's plug-in marker and the context it hands to a part.
namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext
    {
        public PluginContext(string assemblyDir, string contentDir)
        {
            AssemblyDir = assemblyDir;
            ContentDir = contentDir;
        }

        /// <summary>The folder the part's assembly was loaded from.</summary>
        public string AssemblyDir { get; }

        /// <summary>The part's own data folder.</summary>
        public string ContentDir { get; }

        /// <summary>The part's name, as its timeline types record it.</summary>
        public string Spec { get; init; }
    }
}

namespace ManicTime
{
    public interface IServiceConfigurator
    {
        void ConfigureServices(Microsoft.Extensions.DependencyInjection.IServiceCollection services);
    }
}
