/// <summary>
/// Maps integer ids to strings read from an embedded resource. On first access, StringTable's
/// static constructor opens a resource named by DecodeString and reads consecutive length-prefixed
/// strings to the end of the stream. Each string is keyed by its starting byte offset, passed
/// through a fixed arithmetic mask. Lookup returns the entry for an id and throws
/// KeyNotFoundException for any id not produced this way.
/// </summary>
internal sealed class ResourceStrings {
    public static string Lookup(int id) {
        return ResourceStrings.StringTable.Instance.Get(id);
    }

    public static string DecodeString(int key) {
        char[] chars = "4\u0010:\u001F".ToCharArray();
        int index = chars.Length;
        while ((index = index - (unchecked(-~1071336418 - 368594577) ^ 702741843)) >= ~(~((-671120689 ^ -671120065) >> 4) >> 7)) {
            // Characters are combined by XOR with a mask that includes key, and the string table's
            // resource name comes from calling this with a constant argument.
            chars[index] = (char)(chars[index] ^ (~unchecked(-839795516 + 519655661) ^ 320136526) >> 6 ^ key);
        }
        return new string(chars);
    }

    private sealed class StringTable {
        private static readonly ResourceStrings.DecodeFunc decode;
        public static readonly ResourceStrings.StringTable Instance;
        private System.Collections.Generic.Dictionary<int, string> table;

        static StringTable() {
            decode = new ResourceStrings.DecodeFunc(ResourceStrings.DecodeString);
            Instance = new ResourceStrings.StringTable();
        }

        private StringTable() {
            System.IO.Stream stream =
                ResourceStreams.Open(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(decode(~unchecked(-(1)) >> 7)));

            long length = stream.Length;
            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
            table = new System.Collections.Generic.Dictionary<int, string>();

            // The key is taken from the stream position before ReadString advances it, so the
            // valid ids depend on the resource's exact byte layout. Dictionary.Add throws on a
            // duplicate key.
            while (stream.Position < length) {
                table.Add(unchecked((int)stream.Position + (-(-572319634 ^ 572319674) >> 1) ^
                    ~-(-(-43292596) - 43287094 << 1)), reader.ReadString());
            }
        }

        public string Get(int id) {
            return table[id];
        }
    }

    private delegate string DecodeFunc(int p0);
}
