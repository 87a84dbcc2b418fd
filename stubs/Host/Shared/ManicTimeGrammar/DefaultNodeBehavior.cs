// Stand-in for the host's search query option handed to activity fetchers.
namespace Finkit.ManicTime.Shared.ManicTimeGrammar
{
    public enum DefaultNodeBehavior
    {
        Default
    }
}
