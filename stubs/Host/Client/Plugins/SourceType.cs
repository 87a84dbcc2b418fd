// Stand-in for the host's source type: the name a timeline's data comes under, as the add-timeline list shows it.
namespace Finkit.ManicTime.Client.Plugins
{
    public class SourceType
    {
        public SourceType(string name, Func<string> getDisplayName, int order)
        {
            Name = name;
            GetDisplayName = getDisplayName;
            Order = order;
        }

        public string Name { get; }
        public Func<string> GetDisplayName { get; }
        public int Order { get; }
        public string HelpTopic { get; private set; }
        public string Icon32Path { get; private set; }
        public Func<string> GetDescription { get; private set; }

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string icon32Path)
        {
            Icon32Path = icon32Path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            GetDescription = getDescription;
            return this;
        }
    }
}
