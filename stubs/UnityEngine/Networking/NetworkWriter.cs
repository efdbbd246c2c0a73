// Stand-in for Unity's UNet high-level API (UnityEngine.Networking): NetworkWriter and
// NetworkReader. Not the real library (see README). Real binary serialization: numbers little
// endian, packed integers as 7-bit varints, strings as packed byte length + UTF-8; a GameObject,
// Transform or NetworkIdentity is written as the net id of its spawned object and read back
// through the spawned-object table (0 and unknown ids read as null).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        readonly List<byte> buffer = new List<byte>();

        public NetworkWriter() { }

        public byte[] ToArray() => buffer.ToArray();

        void Bytes(byte[] b) => buffer.AddRange(b);

        public void Write(byte value) => buffer.Add(value);
        public void Write(sbyte value) => buffer.Add((byte)value);
        public void Write(bool value) => buffer.Add(value ? (byte)1 : (byte)0);
        public void Write(short value) => Bytes(BitConverter.GetBytes(value));
        public void Write(ushort value) => Bytes(BitConverter.GetBytes(value));
        public void Write(int value) => Bytes(BitConverter.GetBytes(value));
        public void Write(uint value) => Bytes(BitConverter.GetBytes(value));
        public void Write(long value) => Bytes(BitConverter.GetBytes(value));
        public void Write(ulong value) => Bytes(BitConverter.GetBytes(value));
        public void Write(float value) => Bytes(BitConverter.GetBytes(value));
        public void Write(double value) => Bytes(BitConverter.GetBytes(value));
        /// <summary>
        /// UNet writes a string's byte length as a ushort and throws for strings past its maximum
        /// length. This stub writes a packed length and has no limit.
        /// </summary>
        public void Write(string value)
        {
            byte[] b = Encoding.UTF8.GetBytes(value ?? "");
            WritePackedUInt32((uint)b.Length);
            Bytes(b);
        }

        public void WritePackedUInt32(uint value) => WritePackedUInt64(value);
        /// <summary>
        /// UNet's own NetworkWriter packs integers another way: values up to 240 take one byte, and
        /// larger ones start with a length-marking byte. So these bytes do not match the library's.
        /// Here 300 becomes 0xAC 0x02: the low seven bits with the high bit set, then 300 &gt;&gt;
        /// 7 = 2.
        /// </summary>
        public void WritePackedUInt64(ulong value)
        {
            do
            {
                byte b = (byte)(value & 0x7F);
                value >>= 7;
                if (value != 0) b |= 0x80;
                buffer.Add(b);
            }
            while (value != 0);
        }

        public void Write(Vector2 value) { Write(value.x); Write(value.y); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(Color value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }
        public void Write(Color32 value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }

        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
        public void Write(NetworkHash128 value) { Write(value.High); Write(value.Low); }

        /// <summary>Writes the net id of the object's NetworkIdentity (0 when it has none or is
        /// not spawned).</summary>
        public void Write(GameObject value) => Write(value ? value.GetComponent<NetworkIdentity>() : null);
        /// <summary>A Transform is sent as its object's net id: only the root transform of a
        /// spawned object can be sent.</summary>
        public void Write(Transform value)
        {
            NetworkIdentity identity = value ? value.GetComponent<NetworkIdentity>() : null;
            if (value && !identity) Debug.LogWarning("NetworkWriter " + value.name + " has no NetworkIdentity");
            Write(identity);
        }
        public void Write(NetworkIdentity value)
        {
            if (value && value.netId.IsEmpty()) Debug.LogWarning("NetworkWriter " + value.name + " is not spawned (netId 0)");
            WritePackedUInt32(value ? value.netId.Value : 0u);
        }
    }

    public class NetworkReader
    {
        readonly byte[] buffer;
        int pos;

        public NetworkReader(byte[] buffer) { this.buffer = buffer ?? new byte[0]; }

        byte[] Take(int count)
        {
            if (pos + count > buffer.Length) throw new IndexOutOfRangeException("NetworkReader: read " + count + " bytes at " + pos + " past the end (" + buffer.Length + ")");
            var b = new byte[count];
            Array.Copy(buffer, pos, b, 0, count);
            pos += count;
            return b;
        }

        public byte ReadByte() => Take(1)[0];
        public bool ReadBoolean() => Take(1)[0] != 0;
        public int ReadInt32() => BitConverter.ToInt32(Take(4), 0);
        public ulong ReadUInt64() => BitConverter.ToUInt64(Take(8), 0);
        public float ReadSingle() => BitConverter.ToSingle(Take(4), 0);

        public uint ReadPackedUInt32()
        {
            ulong v = ReadPackedUInt64();
            if (v > uint.MaxValue) throw new IndexOutOfRangeException("ReadPackedUInt32: value " + v + " does not fit 32 bits");
            return (uint)v;
        }
        public ulong ReadPackedUInt64()
        {
            ulong value = 0;
            for (int shift = 0; ; shift += 7)
            {
                if (shift > 63) throw new IndexOutOfRangeException("ReadPackedUInt64: malformed value");
                byte b = ReadByte();
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return value;
            }
        }

        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());

        public Transform ReadTransform()
        {
            NetworkInstanceId id = ReadNetworkId();
            if (id.IsEmpty()) return null;
            GameObject go = StandIn.Network.Find(id);
            if (!go)
            {
                Debug.LogWarning("ReadTransform netId:" + id + " not found");
                return null;
            }
            return go.transform;
        }
    }
}
