// Stand-in for the host's translator of resource keys into the user's language.
namespace Finkit.ManicTime.Common
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }
}
