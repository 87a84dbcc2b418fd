// Stand-in for the host's view base class (a WPF control; never created by the host program here) and its
// message helpers, which write to standard error.
using System.Windows.Controls;

namespace Finkit.ManicTime.Client.Main.Views
{
    public class ViewControl : UserControl
    {
    }

    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    public static class ViewHelper
    {
        public static void ShowMessage(object owner, string message, string title, MessageButtons buttons) =>
            Console.Error.WriteLine($"{title}: {message}");

        public static void ShowError(object owner, Exception exception) =>
            Console.Error.WriteLine("error: " + exception?.Message);
    }
}
