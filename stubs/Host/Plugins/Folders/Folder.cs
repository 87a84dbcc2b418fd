// Stand-in for the host's timeline folder (the calendar parts return none).
namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}
