// Stand-in for the host's timeline type: a registered type name and its translated display name.
namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        private readonly Func<string> getDisplayName;

        public TimelineType(string pluginSpec, string typeName, Func<string> getDisplayName)
        {
            TypeName = typeName;
            this.getDisplayName = getDisplayName;
        }

        public string TypeName { get; }
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances()
        {
            AllowMultipleInstances = true;
            return this;
        }

        public string GetDefaultDisplayName() => getDisplayName();
    }
}
