// Stand-in for the host's application log: writes to standard error.
namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception) => Console.Error.WriteLine("error: " + exception.Message);

        public static void WriteDebug(Exception exception) => Console.Error.WriteLine("debug: " + exception.Message);

        public static void WriteInfo(string format, params object[] args) => Console.Error.WriteLine("info: " + string.Format(format, args));
    }

}
