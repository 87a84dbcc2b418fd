// Stand-in for the host's COM helper. No COM server is registered on this machine, so attaching to a
// running one fails as it does where the class is missing: "invalid class string" (CO_E_CLASSSTRING).
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        public static object GetActiveObject(string progId) =>
            throw new COMException($"Invalid class string: {progId}", unchecked((int)0x800401F3));
    }
}
