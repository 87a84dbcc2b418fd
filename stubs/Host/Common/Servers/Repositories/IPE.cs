// Stand-in for the host's protection of stored passwords: decrypts a password saved on a timeline.
namespace Finkit.ManicTime.Common.Servers.Repositories
{
    public interface IPE
    {
        string Decrypt(string encrypted);
    }
}
