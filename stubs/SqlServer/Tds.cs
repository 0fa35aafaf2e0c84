// SQL Server stand-in: the TDS 7.4 wire format it needs, the packets, the request reader (RPC
// parameters as SqlClient sends them) and the response tokens (login, columns, rows, DONE, errors,
// return status and output values). Strings and binaries go out as nvarchar(max)/varbinary(max).
using System;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>The column and parameter types the stand-in speaks.</summary>
    enum Kind { Int1, Int2, Int4, Int8, Bit, Flt4, Flt8, Decimal, DateTime, Time, Guid, NVarChar, VarBinary }

    sealed class Column
    {
        public string Name;
        public Kind Kind;
        public byte Scale;
    }

    /// <summary>A parameter of an RPC request.</summary>
    sealed class Param
    {
        public string Name;
        public bool Output;
        public Kind Kind;
        public byte Scale;
        public object Value;
        public int Ordinal;
    }

    static class Packets
    {
        public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Transaction = 0x0E, Login = 0x10, PreLogin = 0x12;

        /// <summary>Reads one message (its packets up to end-of-message); null when the client has gone.</summary>
        public static byte[] Read(NetworkStream s, out byte type, out byte status)
        {
            var body = new MemoryStream();
            var head = new byte[8];
            type = 0;
            status = 0;
            while (true)
            {
                if (!Fill(s, head)) return null;
                if (body.Length == 0) { type = head[0]; status = head[1]; }
                var data = new byte[((head[2] << 8) | head[3]) - 8];
                if (!Fill(s, data)) return null;
                body.Write(data, 0, data.Length);
                if ((head[1] & 0x01) != 0) return body.ToArray();
            }
        }

        static bool Fill(NetworkStream s, byte[] buf)
        {
            for (int n = 0; n < buf.Length;)
            {
                int r = s.Read(buf, n, buf.Length - n);
                if (r <= 0) return false;
                n += r;
            }
            return true;
        }

        public static void Write(NetworkStream s, byte[] message)
        {
            const int size = 4096 - 8;
            byte id = 1;
            for (int off = 0; off < message.Length || off == 0; off += size)
            {
                int n = Math.Min(size, message.Length - off);
                bool last = off + n >= message.Length;
                var packet = new byte[n + 8];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = id++;
                Buffer.BlockCopy(message, off, packet, 8, n);
                s.Write(packet, 0, packet.Length);
                if (last) break;
            }
        }
    }

    /// <summary>Reads the fields of a request message.</summary>
    sealed class TdsReader
    {
        readonly byte[] b;
        public int Pos;

        public TdsReader(byte[] buffer) { b = buffer; }

        public bool End { get { return Pos >= b.Length; } }
        public byte Byte() { return b[Pos++]; }
        public ushort UShort() { Pos += 2; return BitConverter.ToUInt16(b, Pos - 2); }
        public int Int() { Pos += 4; return BitConverter.ToInt32(b, Pos - 4); }
        public ulong ULong() { Pos += 8; return BitConverter.ToUInt64(b, Pos - 8); }
        public byte[] Bytes(int n) { var r = new byte[n]; Buffer.BlockCopy(b, Pos, r, 0, n); Pos += n; return r; }
        public string Unicode(int chars) { var r = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return r; }
        public string BVarChar() { return Unicode(Byte()); }

        /// <summary>Skips the ALL_HEADERS block that starts batches, RPCs and transaction requests.</summary>
        public void SkipAllHeaders() { Pos += BitConverter.ToInt32(b, Pos); }

        /// <summary>Reads a TYPE_INFO and the value that follows it (RPC parameters).</summary>
        public void TypedValue(Param p)
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26: // INTN
                    Byte();
                    int il = Byte();
                    p.Kind = il == 1 ? Kind.Int1 : il == 2 ? Kind.Int2 : il == 8 ? Kind.Int8 : Kind.Int4;
                    p.Value = il == 0 ? null : il == 1 ? Byte() : il == 2 ? (short)UShort() : il == 4 ? (object)Int() : (long)ULong();
                    break;
                case 0x68: // BITN
                    Byte();
                    p.Kind = Kind.Bit;
                    p.Value = Byte() == 0 ? null : (object)(Byte() != 0);
                    break;
                case 0x6D: // FLTN
                    Byte();
                    int fl = Byte();
                    p.Kind = Kind.Flt8;
                    p.Value = fl == 0 ? null : fl == 4 ? (double)BitConverter.ToSingle(Bytes(4), 0) : (object)BitConverter.ToDouble(Bytes(8), 0);
                    break;
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                    Byte(); Byte();
                    p.Kind = Kind.Decimal;
                    p.Scale = Byte();
                    int dl = Byte();
                    if (dl == 0) break;
                    bool positive = Byte() == 1;
                    var mag = new BigInteger(Bytes(dl - 1), isUnsigned: true);
                    var d = (decimal)mag / (decimal)BigInteger.Pow(10, p.Scale);
                    p.Value = positive ? d : -d;
                    break;
                case 0x6F: // DATETIMN
                    Byte();
                    p.Kind = Kind.DateTime;
                    int tl = Byte();
                    if (tl == 4) p.Value = new DateTime(1900, 1, 1).AddDays(UShort()).AddMinutes(UShort());
                    else if (tl == 8) p.Value = new DateTime(1900, 1, 1).AddDays(Int()).AddTicks((long)Math.Round((uint)Int() * 100000L / 3.0));
                    break;
                case 0x24: // GUID
                    Byte();
                    p.Kind = Kind.Guid;
                    if (Byte() == 16) p.Value = new Guid(Bytes(16));
                    break;
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA7: // VARCHAR
                case 0xAF: // CHAR
                    ushort sl = UShort();
                    Bytes(5);
                    p.Kind = Kind.NVarChar;
                    var sb = sl == 0xFFFF ? Plp() : Short();
                    if (sb != null) p.Value = type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(sb) : Encoding.Latin1.GetString(sb);
                    break;
                case 0xA5: // VARBINARY
                case 0xAD: // BINARY
                    p.Kind = Kind.VarBinary;
                    p.Value = UShort() == 0xFFFF ? Plp() : Short();
                    break;
                case 0xF1: // XML
                    if (Byte() != 0) { BVarChar(); BVarChar(); Unicode(UShort()); }
                    p.Kind = Kind.NVarChar;
                    var xb = Plp();
                    if (xb != null) p.Value = Encoding.Unicode.GetString(xb).TrimStart('\uFEFF');
                    break;
                default:
                    throw new NotSupportedException("The SQL Server stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }

        byte[] Short()
        {
            ushort n = UShort();
            return n == 0xFFFF ? null : Bytes(n);
        }

        byte[] Plp()
        {
            if (ULong() == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (int n = Int(); n != 0; n = Int())
                ms.Write(Bytes(n), 0, n);
            return ms.ToArray();
        }
    }

    /// <summary>Builds a response message token by token.</summary>
    sealed class TdsWriter
    {
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        // Latin1_General, case-insensitive (code page 1252): the collation SqlClient encodes varchar with.
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly MemoryStream ms = new MemoryStream();

        public byte[] ToArray() { return ms.ToArray(); }
        void Byte(byte v) { ms.WriteByte(v); }
        void Bytes(byte[] v) { ms.Write(v, 0, v.Length); }
        void UShort(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
        void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public static byte[] PreLogin()
        {
            return new byte[]
            {
                0x00, 0, 21, 0, 6,  // VERSION
                0x01, 0, 27, 0, 1,  // ENCRYPTION
                0x02, 0, 28, 0, 1,  // INSTOPT
                0x04, 0, 29, 0, 1,  // MARS
                0xFF,
                15, 0, 0x07, 0xD0, 0, 0,
                0x02,               // encryption not supported
                0x00,
                0x00
            };
        }

        public void LoginAck(string database, int packetSize)
        {
            const string prog = "SQL Server stand-in";
            Byte(0xAD);
            UShort(1 + 4 + 1 + prog.Length * 2 + 4);
            Byte(1);
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(prog);
            Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            EnvChange(1, Str(database), Str("master"));
            EnvChange(7, Bin(Collation), Bin(new byte[0]));
            EnvChange(2, Str("us_english"), Str(""));
            EnvChange(4, Str(packetSize.ToString()), Str("4096"));
        }

        static byte[] Str(string s) { var v = new byte[1 + s.Length * 2]; v[0] = (byte)s.Length; Encoding.Unicode.GetBytes(s, 0, s.Length, v, 1); return v; }
        public static byte[] Bin(byte[] b) { var v = new byte[1 + b.Length]; v[0] = (byte)b.Length; b.CopyTo(v, 1); return v; }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(1 + newValue.Length + oldValue.Length);
            Byte(type);
            Bytes(newValue);
            Bytes(oldValue);
        }

        public void DoneToken(byte token, ushort status, ushort curCmd, long rows)
        {
            Byte(token);
            UShort(status);
            UShort(curCmd);
            Long(rows);
        }

        public void Error(int number, string message)
        {
            const string server = "127.0.0.1";
            Byte(0xAA);
            UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            Int(number);
            Byte(1);
            Byte(16);
            UsVarChar(message);
            BVarChar(server);
            BVarChar("");
            Int(1);
        }

        public void ReturnStatus(int value) { Byte(0x79); Int(value); }

        public void ReturnValue(Param p, object value)
        {
            Byte(0xAC);
            UShort(p.Ordinal);
            BVarChar(p.Name);
            Byte(1);
            Int(0);
            UShort(1);
            var c = new Column { Kind = p.Kind, Scale = p.Scale };
            TypeInfo(c);
            Value(c, value);
        }

        public void ColMetadata(Column[] cols)
        {
            Byte(0x81);
            UShort(cols.Length);
            foreach (var c in cols)
            {
                Int(0);
                UShort(0x0001); // nullable
                TypeInfo(c);
                BVarChar(c.Name);
            }
        }

        public void Row(Column[] cols, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < cols.Length; i++)
                Value(cols[i], values[i]);
        }

        void TypeInfo(Column c)
        {
            switch (c.Kind)
            {
                case Kind.Int1: Byte(0x26); Byte(1); break;
                case Kind.Int2: Byte(0x26); Byte(2); break;
                case Kind.Int4: Byte(0x26); Byte(4); break;
                case Kind.Int8: Byte(0x26); Byte(8); break;
                case Kind.Bit: Byte(0x68); Byte(1); break;
                case Kind.Flt4: Byte(0x6D); Byte(4); break;
                case Kind.Flt8: Byte(0x6D); Byte(8); break;
                case Kind.Decimal: Byte(0x6A); Byte(17); Byte(38); Byte(c.Scale); break;
                case Kind.DateTime: Byte(0x6F); Byte(8); break;
                case Kind.Time: Byte(0x29); Byte(7); break;
                case Kind.Guid: Byte(0x24); Byte(16); break;
                case Kind.NVarChar: Byte(0xE7); UShort(0xFFFF); Bytes(Collation); break;
                case Kind.VarBinary: Byte(0xA5); UShort(0xFFFF); break;
            }
        }

        void Value(Column c, object v)
        {
            if (v == null || v is DBNull)
            {
                if (c.Kind == Kind.NVarChar || c.Kind == Kind.VarBinary) Long(-1);
                else Byte(0);
                return;
            }
            switch (c.Kind)
            {
                case Kind.Int1: Byte(1); Byte(Convert.ToByte(v)); break;
                case Kind.Int2: Byte(2); Bytes(BitConverter.GetBytes(Convert.ToInt16(v))); break;
                case Kind.Int4: Byte(4); Int(Convert.ToInt32(v)); break;
                case Kind.Int8: Byte(8); Long(Convert.ToInt64(v)); break;
                case Kind.Bit: Byte(1); Byte((byte)(v is bool ? ((bool)v ? 1 : 0) : Convert.ToInt64(v) != 0 ? 1 : 0)); break;
                case Kind.Flt4: Byte(4); Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); break;
                case Kind.Flt8: Byte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); break;
                case Kind.Decimal:
                    var d = Convert.ToDecimal(v);
                    var bits = decimal.GetBits(d);
                    var mag = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
                    int scale = (bits[3] >> 16) & 0xFF;
                    mag = scale <= c.Scale ? mag * BigInteger.Pow(10, c.Scale - scale) : mag / BigInteger.Pow(10, scale - c.Scale);
                    var m = new byte[16];
                    mag.TryWriteBytes(m, out _, isUnsigned: true);
                    Byte(17);
                    Byte((byte)(d < 0 ? 0 : 1));
                    Bytes(m);
                    break;
                case Kind.DateTime:
                    var t = v is DateTime ? (DateTime)v : DateTime.Parse(Convert.ToString(v));
                    Byte(8);
                    Int((t.Date - new DateTime(1900, 1, 1)).Days);
                    Int((int)Math.Min(25919999, Math.Round(t.TimeOfDay.Ticks * 3 / 100000.0)));
                    break;
                case Kind.Time:
                    Byte(5);
                    Bytes(BitConverter.GetBytes(((TimeSpan)v).Ticks).AsSpan(0, 5).ToArray());
                    break;
                case Kind.Guid:
                    Byte(16);
                    Bytes((v is Guid ? (Guid)v : Guid.Parse(v is byte[] ? Encoding.ASCII.GetString((byte[])v) : v.ToString())).ToByteArray());
                    break;
                case Kind.NVarChar:
                    Plp(Encoding.Unicode.GetBytes(v is byte[] ? Encoding.UTF8.GetString((byte[])v) : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case Kind.VarBinary:
                    Plp(v is byte[] ? (byte[])v : Encoding.UTF8.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
            }
        }

        void Plp(byte[] data)
        {
            Long(data.Length);
            if (data.Length > 0) { Int(data.Length); Bytes(data); }
            Int(0);
        }
    }
}
