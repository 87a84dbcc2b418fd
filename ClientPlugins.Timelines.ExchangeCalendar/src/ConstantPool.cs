/*
 * Serves numeric constants and typed arrays from binary data embedded in the assembly. On first
 * use, ConstantTable's static constructor opens a manifest resource through ResourceStreams.Open.
 * It reads four count-prefixed sections of ints, longs, floats and doubles, and keeps the single
 * Instance that GetInt, GetLong, GetFloat and GetDouble index into. LoadArray reads a
 * self-describing array from a caller's byte buffer through the same stream wrapper. Any exception
 * in the static constructor comes back as TypeInitializationException on every later access.
 */
using System;

internal class ConstantPool {
    public static int GetInt(int index) {
        // An index past the end of the section throws, and so does any index into a section whose
        // stored count was not positive, because its array stays null.
        return ConstantPool.ConstantTable.Instance.ints[index];
    }

    public static long GetLong(int index) {
        return ConstantPool.ConstantTable.Instance.longs[index];
    }

    public static float GetFloat(int index) {
        return ConstantPool.ConstantTable.Instance.floats[index];
    }

    public static double GetDouble(int index) {
        return ConstantPool.ConstantTable.Instance.doubles[index];
    }

    public static Array LoadArray(byte[] data) {
        System.IO.Stream stream = ResourceStreams.Open(new System.IO.MemoryStream(data));
        try {
            return ConstantPool.ConstantTable.ReadArray(stream);
        } finally {
            // first is 0 exactly when Open returned a stream, so only a non-null stream is
            // disposed, and disposal happens even if ReadArray throws.
            int first;
            if (stream != null) {
                first = 0;
            } else {
                first = 1;
            }

            if (first == 0) {
                ((IDisposable)stream).Dispose();
            }
        }
    }

    public static string GetResourceName() {
        // Each character is XOR-ed with a fixed key, walking from the last index down to 0, and
        // the result is the manifest resource name used by ConstantTable.
        char[] chars = "1=:\u0011".ToCharArray();
        int num = chars.Length;
        while ((num = num - 1) >= 0) {
            chars[num] = (char)(chars[num] ^ 114);
        }

        return new string(chars);
    }

    private sealed class ConstantTable {
        /// <summary>
        /// This must be assigned before Instance in the static constructor, because the instance
        /// constructor calls it to find the resource.
        /// </summary>
        private static readonly ConstantPool.NameProvider resourceName;

        public static readonly ConstantPool.ConstantTable Instance;

        internal int[] ints;

        internal long[] longs;

        internal float[] floats;

        internal double[] doubles;

        static ConstantTable() {
            resourceName = new ConstantPool.NameProvider(ConstantPool.GetResourceName);
            Instance = new ConstantPool.ConstantTable();
        }

        private ConstantTable() {
            System.IO.Stream stream = ResourceStreams.Open(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName()));
            ReadArrays(stream);
        }

        private void ReadArrays(System.IO.Stream stream) {
            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);

            // Each section starts with a masked Int32 count, and a count of zero or less skips the
            // section. Values are stored from the last index down, so the first value read lands
            // at index count-1.
            int count = reader.ReadInt32() ^ unchecked(-~1659941074);
            if (count > 0) {
                ints = new int[count];
                while ((count = count - 1) >= 0) {
                    ints[count] = reader.ReadInt32() ^ ~-1542984055;
                }
            }

            count = reader.ReadInt32() ^ unchecked((-802625469 ^ -632888220) + -150580948);
            if (count > 0) {
                longs = new long[count];
                while ((count = count - 1) >= 0) {
                    longs[count] = reader.ReadInt64() ^ unchecked(2047188954 + -222854756);
                }
            }

            count = reader.ReadInt32() ^ (~-1084716378 ^ 52860487);
            if (count > 0) {
                floats = new float[count];
                while ((count = count - 1) >= 0) {
                    // Unlike the int and long sections, floats and doubles are read exactly as
                    // stored, with no mask.
                    floats[count] = reader.ReadSingle();
                }
            }

            count = reader.ReadInt32() ^ unchecked(~-316375608 + 270346117);
            if (count > 0) {
                doubles = new double[count];
                while ((count = count - 1) >= 0) {
                    doubles[count] = reader.ReadDouble();
                }
            }
        }

        internal static System.Array ReadArray(System.IO.Stream stream) {
            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);

            // The layout is a masked Int32 length, a type-name string, then a kind byte. Kinds 1
            // and 2 return a byte or char array directly and ignore the type name. Other kinds
            // build an array of the named type, and Type.GetType with throwOnError true throws if
            // the name can't be resolved.
            int length = reader.ReadInt32() ^ 1897090071;
            string typeName = reader.ReadString();
            byte kind = reader.ReadByte();

            if (kind == 1) {
                byte[] bytes = new byte[length];
                reader.Read(bytes, 0, length);
                return bytes;
            }

            if (kind == 2) {
                return reader.ReadChars(length);
            }

            Array array = Array.CreateInstance(Type.GetType(typeName, true), length);

            FillArray(kind, array, length, reader);
            return array;
        }

        private static void FillArray(byte kind, Array array, int count, System.IO.BinaryReader reader) {
            // Kinds 3 to 13 each read one BinaryReader primitive and any other kind throws
            // InvalidOperationException. SetValue widens where it can but throws if the value
            // doesn't fit, for example kind 7 (Int64) into an int[].
            for (int index = 0; index < count; index++) {
                object value;
                switch (kind) {
                case 3:
                    value = reader.ReadBoolean();
                    break;
                case 4:
                    value = reader.ReadDouble();
                    break;
                case 5:
                    value = reader.ReadInt16();
                    break;
                case 6:
                    value = reader.ReadInt32();
                    break;
                case 7:
                    value = reader.ReadInt64();
                    break;
                case 8:
                    value = reader.ReadSByte();
                    break;
                case 9:
                    value = reader.ReadSingle();
                    break;
                case 10:
                    value = reader.ReadUInt16();
                    break;
                case 11:
                    value = reader.ReadUInt32();
                    break;
                case 12:
                    value = reader.ReadUInt64();
                    break;
                case 13:
                    value = reader.ReadDecimal();
                    break;
                default:
                    throw new InvalidOperationException();
                }

                array.SetValue(value, index);
            }
        }
    }

    private delegate string NameProvider();
}
