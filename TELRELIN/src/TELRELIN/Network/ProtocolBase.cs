/*
 * Turns message objects into bytes and back by reflection, and cuts a byte stream into frames. A
 * protocol class's public instance fields are its wire body: Pack walks them through WriteObject
 * and WriteValue, and Unpack fills them back through ReadInto and ReadValue, both using the same
 * cached field order from Fields. ToFrame puts a length and the ID in front of the body.
 * FrameReader does the reverse on incoming bytes and hands out untyped ProtocolBase objects, whose
 * Data a caller unpacks into the matching class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace TELRELIN.Network
{
    /// <summary>
    /// A message on the wire: its ProtocolID and its body. Every protocol class derives from this one
    /// and is packed by the one serializer here: the class's public fields in declaration order,
    /// little-endian, strings (UTF-8) and arrays with an int length before them, nested records
    /// inline.
    /// A frame is uint length (of what follows it), uint ProtocolID, body.
    /// </summary>
    public class ProtocolBase
    {
        /// <summary>
        /// Set from the class's own Protocol_ID or from a received frame, and zero when a class
        /// declares none. It is private, so the serializer never packs it.
        /// </summary>
        private uint m_ID;
        /// <summary>
        /// Set only by the (id, data) constructor. Unpack leaves it untouched, so Data keeps
        /// returning the received bytes even after the fields are filled.
        /// </summary>
        private byte[] m_Data;

        public ProtocolBase()
        {
            // Finds the public static Protocol_ID declared on the concrete class; a const
            // qualifies because it is a static literal field.
            FieldInfo f = GetType().GetField("Protocol_ID", BindingFlags.Public | BindingFlags.Static);
            if (f != null) m_ID = (uint)f.GetValue(null);
        }

        public ProtocolBase(uint id, byte[] data)
        {
            m_ID = id;
            m_Data = data;
        }

        public uint ID { get { return m_ID; } }

        /// <summary>The raw body: as received, or this object's fields packed.</summary>
        public byte[] Data { get { return m_Data ?? Pack(); } }

        /// <summary>
        /// Packs afresh on every call, so a changed field shows up in the next Pack.
        /// </summary>
        public byte[] Pack()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            WriteObject(w, this, GetType());
            return ms.ToArray();
        }

        public void Unpack(byte[] data)
        {
            // A null body is read as empty, so a class with fields throws EndOfStreamException on
            // its first read, while a class with no fields unpacks without error.
            BinaryReader r = new BinaryReader(new MemoryStream(data ?? new byte[0]));
            ReadInto(r, this);
        }

        /// <summary>The frame that carries this protocol.</summary>
        public byte[] ToFrame()
        {
            byte[] body = Data;
            // Example: a 10-byte body gives an 18-byte frame whose first word is 14, which counts
            // the ID and the body but not the length word itself.
            byte[] frame = new byte[8 + body.Length];
            BitConverter.GetBytes((uint)(4 + body.Length)).CopyTo(frame, 0);
            BitConverter.GetBytes(ID).CopyTo(frame, 4);
            body.CopyTo(frame, 8);
            return frame;
        }

        /// <summary>
        /// Per-type field order, shared by all threads and filled on first use under the lock in
        /// Fields.
        /// </summary>
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] Fields(Type t)
        {
            lock (s_Fields)
            {
                FieldInfo[] fs;
                if (s_Fields.TryGetValue(t, out fs)) return fs;
                // Takes only public instance fields, so ProtocolBase's private members and the
                // static Protocol_ID constants stay off the wire.
                List<FieldInfo> list = new List<FieldInfo>(t.GetFields(BindingFlags.Public | BindingFlags.Instance));
                // Metadata-token order is taken as declaration order.
                list.Sort((a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
                // Fields of a base record come first.
                list.Sort((a, b) => Depth(a.DeclaringType).CompareTo(Depth(b.DeclaringType)));
                s_Fields[t] = fs = list.ToArray();
                return fs;
            }
        }

        /// <summary>
        /// Counts the type and each base up to object; for example object gives 1, ProtocolBase 2
        /// and a protocol class 3.
        /// </summary>
        private static int Depth(Type t) { int d = 0; for (; t != null; t = t.BaseType) d++; return d; }

        private static void WriteObject(BinaryWriter w, object o, Type t)
        {
            // A null nested record is written as a fresh default instance: zeros for its fixed
            // fields and length 0 for its strings and arrays. Reading it back therefore yields a
            // non-null record.
            if (o == null) o = Activator.CreateInstance(t);
            foreach (FieldInfo f in Fields(t)) WriteValue(w, f.GetValue(o), f.FieldType);
        }

        private static void WriteValue(BinaryWriter w, object v, Type t)
        {
            // An enum goes as its underlying integer, so a long-based enum takes 8 bytes.
            if (t.IsEnum) { WriteValue(w, Convert.ChangeType(v, Enum.GetUnderlyingType(t)), Enum.GetUnderlyingType(t)); return; }
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: w.Write((bool)v); return;
                case TypeCode.Byte: w.Write((byte)v); return;
                case TypeCode.SByte: w.Write((sbyte)v); return;
                case TypeCode.Int16: w.Write((short)v); return;
                case TypeCode.UInt16: w.Write((ushort)v); return;
                case TypeCode.Int32: w.Write((int)v); return;
                case TypeCode.UInt32: w.Write((uint)v); return;
                case TypeCode.Int64: w.Write((long)v); return;
                case TypeCode.UInt64: w.Write((ulong)v); return;
                case TypeCode.Single: w.Write((float)v); return;
                case TypeCode.Double: w.Write((double)v); return;
                case TypeCode.String:
                    // A null string is written as empty, which is a 4-byte length of 0. The length
                    // counts UTF-8 bytes, not characters: "ab" gives length 2 and then 2 bytes, 6
                    // in all.
                    byte[] s = Encoding.UTF8.GetBytes((string)v ?? string.Empty);
                    w.Write(s.Length);
                    w.Write(s);
                    return;
            }
            if (t.IsArray)
            {
                Array a = (Array)v;
                // A null array writes length 0 and reads back as an empty array, never as null.
                w.Write(a == null ? 0 : a.Length);
                if (a != null) foreach (object e in a) WriteValue(w, e, t.GetElementType());
                return;
            }
            // Any other type is taken as a nested record and written inline, with no length or ID
            // of its own.
            WriteObject(w, v, t);
        }

        private static void ReadInto(BinaryReader r, object o)
        {
            foreach (FieldInfo f in Fields(o.GetType())) f.SetValue(o, ReadValue(r, f.FieldType));
        }

        private static object ReadValue(BinaryReader r, Type t)
        {
            if (t.IsEnum) return Enum.ToObject(t, ReadValue(r, Enum.GetUnderlyingType(t)));
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: return r.ReadBoolean();
                case TypeCode.Byte: return r.ReadByte();
                case TypeCode.SByte: return r.ReadSByte();
                case TypeCode.Int16: return r.ReadInt16();
                case TypeCode.UInt16: return r.ReadUInt16();
                case TypeCode.Int32: return r.ReadInt32();
                case TypeCode.UInt32: return r.ReadUInt32();
                case TypeCode.Int64: return r.ReadInt64();
                case TypeCode.UInt64: return r.ReadUInt64();
                case TypeCode.Single: return r.ReadSingle();
                case TypeCode.Double: return r.ReadDouble();
                case TypeCode.String: return Encoding.UTF8.GetString(r.ReadBytes(ReadLength(r)));
            }
            if (t.IsArray)
            {
                int n = ReadLength(r);
                // ReadLength caps the count at the number of unread bytes, so a bad count cannot
                // allocate more elements than the body has bytes.
                Array a = Array.CreateInstance(t.GetElementType(), n);
                for (int i = 0; i < n; i++) a.SetValue(ReadValue(r, t.GetElementType()), i);
                return a;
            }
            // A nested record needs a parameterless constructor; for a ProtocolBase-derived
            // record, that constructor also sets its ID.
            object o = Activator.CreateInstance(t);
            ReadInto(r, o);
            return o;
        }

        private static int ReadLength(BinaryReader r)
        {
            int n = r.ReadInt32();
            // Throws InvalidDataException for a negative count or a count larger than the unread
            // bytes, so a short string body fails here instead of being silently cut.
            if (n < 0 || n > r.BaseStream.Length - r.BaseStream.Position) throw new InvalidDataException("bad length " + n);
            return n;
        }
    }

    /// <summary>Cuts whole frames out of a byte stream however it was split into reads.</summary>
    public class FrameReader
    {
        /// <summary>
        /// Holds bytes that have arrived but do not yet form a whole frame, kept between calls.
        /// </summary>
        private readonly MemoryStream m_Buffer = new MemoryStream();

        /// <summary>
        /// Appends count bytes of data and returns every frame now complete, in arrival order. A
        /// trailing partial frame stays for the next call, and an empty list means no frame is
        /// complete yet.
        /// </summary>
        public List<ProtocolBase> Feed(byte[] data, int count)
        {
            m_Buffer.Write(data, 0, count);
            List<ProtocolBase> frames = new List<ProtocolBase>();
            byte[] all = m_Buffer.ToArray();
            int pos = 0;
            // Both the length word and the ID word must be buffered before a frame is examined.
            while (all.Length - pos >= 8)
            {
                uint len = BitConverter.ToUInt32(all, pos);
                // A length under 4 could not even hold the ID.
                if (len < 4) throw new InvalidDataException("bad frame length " + len);
                // Example: a length of 14 needs 18 bytes from pos, so with only 12 buffered the
                // loop stops and waits for more.
                if (all.Length - pos - 4 < len) break;
                uint id = BitConverter.ToUInt32(all, pos + 4);
                byte[] body = new byte[len - 4];
                Array.Copy(all, pos + 8, body, 0, body.Length);
                // Frames come out untyped, holding only the ID and the raw body.
                frames.Add(new ProtocolBase(id, body));
                pos += 4 + (int)len;
            }
            // Rewrites the buffer to keep only the unconsumed tail, for example the 12 bytes of a
            // half-received frame.
            m_Buffer.SetLength(0);
            m_Buffer.Write(all, pos, all.Length - pos);
            return frames;
        }
    }
}
