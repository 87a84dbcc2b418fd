/// <summary>
/// The stream helper that the numbered tables pass their embedded resource through. Those
/// resources are not part of this repository, so the stream is handed back as it is.
/// </summary>
internal static class ResourceStreams
{
    public static System.IO.Stream Open(System.IO.Stream stream) => stream;
}
