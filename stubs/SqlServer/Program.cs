// SQL Server stand-in: a small TDS listener on 127.0.0.1 for Mono's System.Data.SqlClient. Every SQL
// batch, stored procedure call (RPC by name) and parameterised text command (sp_executesql) is handed
// to MariaDB through MySqlConnector; BeginTransaction/Commit/Rollback map to MariaDB transactions.
// A stored procedure's OUT parameters come back as output values, an OUT parameter named return_value
// as the call's return status. Usage: SqlServer <port> <MySqlConnector connection string>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MySqlConnector;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + args[0]);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, args[1]).Run()) { IsBackground = true }.Start();
            }
        }
    }

    sealed class Session
    {
        readonly TcpClient client;
        readonly string mariaDb;
        NetworkStream stream;
        MySqlConnection conn;
        MySqlTransaction tx;
        long txId;

        public Session(TcpClient client, string mariaDb)
        {
            this.client = client;
            this.mariaDb = mariaDb;
        }

        public void Run()
        {
            try
            {
                stream = client.GetStream();
                while (true)
                {
                    byte type, status;
                    var msg = Packets.Read(stream, out type, out status);
                    if (msg == null) break;
                    if ((status & 0x08) != 0 && tx != null) { tx.Rollback(); tx = null; } // connection reset from the pool
                    var w = new TdsWriter();
                    switch (type)
                    {
                        case Packets.PreLogin: Packets.Write(stream, TdsWriter.PreLogin()); continue;
                        case Packets.Login: Login(msg, w); break;
                        case Packets.SqlBatch: Batch(msg, w); break;
                        case Packets.Rpc: Rpc(msg, w); break;
                        case Packets.Transaction: Transaction(msg, w); break;
                        case Packets.Attention: w.DoneToken(TdsWriter.Done, TdsWriter.DoneAttention, 0, 0); break;
                        default: throw new NotSupportedException("TDS message type " + type);
                    }
                    Packets.Write(stream, w.ToArray());
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("session ended: " + e);
            }
            finally
            {
                conn?.Dispose();
                client.Dispose();
            }
        }

        void Login(byte[] msg, TdsWriter w)
        {
            var r = new TdsReader(msg);
            int packetSize = BitConverter.ToInt32(msg, 8);
            r.Pos = BitConverter.ToUInt16(msg, 68);
            string database = r.Unicode(BitConverter.ToUInt16(msg, 70));
            var cs = new MySqlConnectionStringBuilder(mariaDb) { AllowUserVariables = true, ConvertZeroDateTime = true };
            if (database != "") cs.Database = database;
            try
            {
                conn = new MySqlConnection(cs.ConnectionString);
                conn.Open();
                w.LoginAck(cs.Database, packetSize);
                w.DoneToken(TdsWriter.Done, 0, 0, 0);
            }
            catch (Exception e)
            {
                w.Error(18456, "Login failed: " + e.Message);
                w.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0);
            }
        }

        void Batch(byte[] msg, TdsWriter w)
        {
            var r = new TdsReader(msg);
            r.SkipAllHeaders();
            string sql = r.Unicode((msg.Length - r.Pos) / 2);
            try
            {
                long rows = Results(Command(TSql.Rewrite(sql)), w, TdsWriter.Done);
                w.DoneToken(TdsWriter.Done, rows >= 0 ? TdsWriter.DoneCount : (ushort)0, 0, Math.Max(rows, 0));
            }
            catch (Exception e)
            {
                Fail(w, e, TdsWriter.Done);
            }
        }

        void Rpc(byte[] msg, TdsWriter w)
        {
            var r = new TdsReader(msg);
            r.SkipAllHeaders();
            ushort nameLength = r.UShort();
            string name = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "") : r.Unicode(nameLength);
            r.UShort();
            var pars = new List<Param>();
            try
            {
                while (!r.End)
                {
                    var p = new Param { Ordinal = pars.Count, Name = r.BVarChar() };
                    p.Output = (r.Byte() & 0x01) != 0;
                    r.TypedValue(p);
                    pars.Add(p);
                }
                long rows;
                int status = 0;
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    var cmd = Command(TSql.Rewrite((string)pars[0].Value));
                    foreach (var p in pars.Skip(2))
                        cmd.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
                    rows = Results(cmd, w, TdsWriter.DoneInProc);
                    w.ReturnStatus(status);
                }
                else
                {
                    rows = Procedure(TSql.ProcedureName(name), pars, w, out status);
                }
                w.DoneToken(TdsWriter.DoneProc, rows >= 0 ? TdsWriter.DoneCount : (ushort)0, 0xE0, Math.Max(rows, 0));
            }
            catch (Exception e)
            {
                Fail(w, e, TdsWriter.DoneProc);
            }
        }

        /// <summary>
        /// Calls the MariaDB procedure with the parameters it declares, matched by name: OUT/INOUT
        /// parameters pass through user variables, undeclared ones are refused as SQL Server does.
        /// </summary>
        long Procedure(string name, List<Param> pars, TdsWriter w, out int status)
        {
            var declared = new List<string[]>();
            var look = Command("SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() " +
                               "AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' AND PARAMETER_NAME IS NOT NULL ORDER BY ORDINAL_POSITION");
            look.Parameters.AddWithValue("@name", name);
            using (var r = look.ExecuteReader())
                while (r.Read()) declared.Add(new[] { r.GetString(0), r.GetString(1) });

            var cmd = Command("");
            var set = Command("");
            var text = new StringBuilder();
            var args = new List<string>();
            var outs = new List<Param>();
            var outVars = new List<string>();
            string returnVar = null;
            var left = pars.ToList();
            for (int i = 0; i < declared.Count; i++)
            {
                var p = left.FirstOrDefault(x => x.Name.TrimStart('@').Equals(declared[i][0], StringComparison.OrdinalIgnoreCase));
                left.Remove(p);
                if (declared[i][1] == "IN")
                {
                    if (p != null) cmd.Parameters.AddWithValue("@p" + i, p.Value ?? DBNull.Value);
                    args.Add(p != null ? "@p" + i : "NULL");
                    continue;
                }
                if (p != null) set.Parameters.AddWithValue("@p" + i, p.Value ?? DBNull.Value);
                text.Append("SET @_o" + i + " = " + (p != null ? "@p" + i : "NULL") + "; ");
                args.Add("@_o" + i);
                if (p != null && p.Output) { outs.Add(p); outVars.Add("@_o" + i); }
                else if (declared[i][0].Equals("return_value", StringComparison.OrdinalIgnoreCase)) returnVar = "@_o" + i;
            }
            if (left.Count > 0)
                throw new InvalidOperationException(left[0].Name + " is not a parameter for procedure " + name + ".");
            if (text.Length > 0)
            {
                set.CommandText = text.ToString();
                set.ExecuteNonQuery();
            }
            cmd.CommandText = "CALL `" + name + "`(" + string.Join(", ", args) + ")";
            long rows = Results(cmd, w, TdsWriter.DoneInProc);

            status = 0;
            object[] values = new object[0];
            if (returnVar != null) outVars.Add(returnVar);
            if (outVars.Count > 0)
                using (var r = Command("SELECT " + string.Join(", ", outVars)).ExecuteReader())
                {
                    r.Read();
                    values = Enumerable.Range(0, r.FieldCount).Select(r.GetValue).ToArray();
                }
            if (returnVar != null && !(values[values.Length - 1] is DBNull))
                status = Convert.ToInt32(values[values.Length - 1]);
            w.ReturnStatus(status);
            for (int i = 0; i < outs.Count; i++)
                w.ReturnValue(outs[i], values[i]);
            return rows;
        }

        void Transaction(byte[] msg, TdsWriter w)
        {
            var r = new TdsReader(msg);
            r.SkipAllHeaders();
            ushort request = r.UShort();
            var id = TdsWriter.Bin(BitConverter.GetBytes(txId));
            var none = TdsWriter.Bin(new byte[0]);
            if (request == 5)
            {
                tx = conn.BeginTransaction();
                w.EnvChange(8, TdsWriter.Bin(BitConverter.GetBytes(++txId)), none);
            }
            else if (request == 7 || request == 8)
            {
                if (request == 7) tx?.Commit(); else tx?.Rollback();
                tx = null;
                w.EnvChange((byte)(request == 7 ? 9 : 10), none, id);
            }
            w.DoneToken(TdsWriter.Done, 0, 0, 0);
        }

        MySqlCommand Command(string text)
        {
            return new MySqlCommand(text, conn, tx);
        }

        /// <summary>Sends every result set the command gives; returns MariaDB's count of changed rows.</summary>
        static long Results(MySqlCommand cmd, TdsWriter w, byte doneToken)
        {
            using (var r = cmd.ExecuteReader())
            {
                do
                {
                    if (r.FieldCount == 0) continue;
                    var schema = r.GetColumnSchema();
                    var cols = Enumerable.Range(0, r.FieldCount).Select(i => new Column
                    {
                        Name = r.GetName(i),
                        Kind = KindOf(r.GetFieldType(i)),
                        Scale = (byte)Math.Min(38, schema[i].NumericScale ?? 0)
                    }).ToArray();
                    foreach (var c in cols.Where(c => c.Name == "int:")) { c.Name = ""; c.Kind = Kind.Int4; }
                    w.ColMetadata(cols);
                    long n = 0;
                    var values = new object[cols.Length];
                    for (; r.Read(); n++)
                    {
                        r.GetValues(values);
                        w.Row(cols, values);
                    }
                    w.DoneToken(doneToken, TdsWriter.DoneMore | TdsWriter.DoneCount, 0xC1, n);
                } while (r.NextResult());
                return r.RecordsAffected;
            }
        }

        static Kind KindOf(Type t)
        {
            if (t == typeof(bool)) return Kind.Bit;
            if (t == typeof(byte)) return Kind.Int1;
            if (t == typeof(sbyte) || t == typeof(short)) return Kind.Int2;
            if (t == typeof(ushort) || t == typeof(int)) return Kind.Int4;
            if (t == typeof(uint) || t == typeof(long) || t == typeof(ulong)) return Kind.Int8;
            if (t == typeof(float)) return Kind.Flt4;
            if (t == typeof(double)) return Kind.Flt8;
            if (t == typeof(decimal)) return Kind.Decimal;
            if (t == typeof(DateTime)) return Kind.DateTime;
            if (t == typeof(TimeSpan)) return Kind.Time;
            if (t == typeof(Guid)) return Kind.Guid;
            if (t == typeof(byte[])) return Kind.VarBinary;
            return Kind.NVarChar;
        }

        static void Fail(TdsWriter w, Exception e, byte doneToken)
        {
            Console.WriteLine("error: " + e.Message);
            w.Error(e is MySqlException ? ((MySqlException)e).Number : 50000, e.Message);
            w.DoneToken(doneToken, TdsWriter.DoneError, 0, 0);
        }
    }
}
