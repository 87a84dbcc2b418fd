/*
 * Serves strings by integer key from a table read once from an embedded resource. The first
 * LookupString call runs StringStore's static constructor, which opens the resource named by the
 * decoder's result and reads every length-prefixed string into a dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringTable {
    public static string LookupString(int i) {
        return StringStore.Instance.GetValue(i);
    }

    public static string XorDecode(int i) {
        char[] chars = "".ToCharArray();
        int length = chars.Length;
        while (--length >= 0) {
            chars[length] = (char)(chars[length] ^ 107 ^ i);
        }

        return new string(chars);
    }

    private sealed class StringStore {
        private static readonly StringDecoder _decoder;

        public static readonly StringStore Instance;

        private readonly Dictionary<int, string> _values;

        static StringStore() {
            _decoder = new StringDecoder(XorDecode);
            Instance = new StringStore();
        }

        private StringStore() {
            Stream stream = ResourceStreams.Open(Assembly.GetExecutingAssembly().GetManifestResourceStream(_decoder(0)));
            _values = new Dictionary<int, string>();
            long length = stream.Length;
            BinaryReader binaryReader = new BinaryReader(stream);
            while (stream.Position < length) {
                // Each string's key is its start offset plus 30, XORed with 15648. For example,
                // the first string, at offset 0, gets 30 ^ 15648 = 15678. Distinct offsets
                // therefore never collide in Add.
                _values.Add(((int)stream.Position + 30) ^ 15648, binaryReader.ReadString());
            }
        }

        public string GetValue(int i) {
            // An unknown key throws KeyNotFoundException.
            return _values[i];
        }
    }

    private delegate string StringDecoder(int p0);
}
