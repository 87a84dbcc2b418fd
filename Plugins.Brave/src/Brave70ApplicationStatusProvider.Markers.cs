namespace Plugins.Brave
{
    /// <summary>
    /// The markers the busy check looks for in the automation name of a Brave window.
    /// </summary>
    public partial class Brave70ApplicationStatusProvider
    {
        /// <summary>The marker that ends the name of a busy window.</summary>
        private const string BusyUnicodeHeader = "\u25CF";

        /// <summary>The text after the window title: it must start with a visible character.</summary>
        private const string TextAfterTitleRegEx = @"^\S";

        private const char UnicodeBusyCharacter = '\u25CF';

        /// <summary>The name of the button that shows a tab group.</summary>
        private const string BraveTabGroupIconName = "Tab group";
    }
}
