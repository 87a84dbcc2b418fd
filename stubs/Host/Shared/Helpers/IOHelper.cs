// Stand-in for the host's IOHelper: runs a file action, trying again a few times on an IOException.
using System.IO;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < 3)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
