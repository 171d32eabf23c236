// SQL Server stand-in (not SQL Server): SQL Server can't be had here. This small TDS server on
// 127.0.0.1:1433 answers the framework's own System.Data.SqlClient (any login is taken) and hands
// every statement to SQLite (Mono.Data.Sqlite) to run for real, in one in-memory database that is
// loaded anew from the db/*.sql scripts at each start. Its own SQL handling is only this: it drops
// the [db].[dbo]. qualifiers of three-part names, keeps each CREATE PROCEDURE as its parameters and
// body, makes an INT IDENTITY(1,1) key SQLite's integer row key, and splits a script at GO.
// Usage: mono SqlServer.exe DB_FOLDER
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

class SqlServerStandIn
{
    class Procedure
    {
        public string[] Parameters;
        public string Body;
    }

    /// <summary>
    /// Every connection shares this one database, whatever database its login names. Unlike SQL
    /// Server, the Customers and RSSFeeds connection strings therefore reach the same tables.
    /// </summary>
    static readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
    static readonly Dictionary<string, Procedure> procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);

    static void Main(string[] args)
    {
        db.Open();
        foreach (string file in Directory.GetFiles(args[0], "*.sql").OrderBy(f => f))
        {
            foreach (string script in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                Load(Translate(script));
            }
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
        listener.Start();
        Console.WriteLine("SQL Server stand-in on 127.0.0.1:1433");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Load(string script)
    {
        Match m = Regex.Match(script, @"^(\s*--[^\n]*)*\s*CREATE\s+PROC(EDURE)?\s+\[?(\w+)\]?(.*?)\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        if (m.Success)
        {
            // Only the parameter names are kept. Defaults and OUTPUT markers are dropped, unlike
            // in SQL Server.
            procedures[m.Groups[3].Value] = new Procedure
            {
                Parameters = Regex.Matches(m.Groups[4].Value, @"@\w+").Cast<Match>().Select(p => p.Value).ToArray(),
                Body = m.Groups[5].Value
            };
        }
        else if (script.Trim().Length > 0)
        {
            using (SqliteCommand cmd = new SqliteCommand(script, db))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }

    static string Translate(string sql)
    {
        sql = Regex.Replace(sql, @"\[?\w+\]?\.\[?dbo\]?\.", "", RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", RegexOptions.IgnoreCase);
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(stream, out type)) != null)
                {
                    switch (type)
                    {
                        case 0x12: WriteMessage(stream, new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 12, 0, 7, 0xD0, 0, 0, 2 }); break;
                        case 0x10: WriteMessage(stream, LoginReply()); break;
                        case 0x01: WriteMessage(stream, Batch(message)); break;
                        case 0x03: WriteMessage(stream, Rpc(message)); break;
                        case 0x06: WriteMessage(stream, Tokens(w => WriteDone(w, 0xFD, 0x20, 0, 0))); break;
                    }
                }
            }
            catch (IOException)
            {
            }
        }
    }

    static byte[] ReadMessage(Stream stream, out byte type)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do
        {
            if (!ReadFully(stream, header, 8))
            {
                return null;
            }
            type = header[0];
            byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadFully(stream, payload, payload.Length))
            {
                return null;
            }
            message.Write(payload, 0, payload.Length);
        } while ((header[1] & 0x01) == 0);
        return message.ToArray();
    }

    static bool ReadFully(Stream stream, byte[] buffer, int count)
    {
        for (int done = 0, n; done < count; done += n)
        {
            if ((n = stream.Read(buffer, done, count - done)) <= 0)
            {
                return false;
            }
        }
        return true;
    }

    static void WriteMessage(Stream stream, byte[] reply)
    {
        const int payloadSize = 4096 - 8;
        int offset = 0;
        byte packetId = 1;
        do
        {
            int n = Math.Min(payloadSize, reply.Length - offset);
            bool last = offset + n == reply.Length;
            byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, packetId++, 0 };
            stream.Write(header, 0, header.Length);
            stream.Write(reply, offset, n);
            offset += n;
        } while (offset < reply.Length);
    }

    static byte[] Tokens(Action<BinaryWriter> write)
    {
        MemoryStream tokens = new MemoryStream();
        write(new BinaryWriter(tokens));
        return tokens.ToArray();
    }

    static byte[] LoginReply()
    {
        return Tokens(w =>
        {
            byte[] program = Encoding.Unicode.GetBytes("SQL Server stand-in");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + program.Length + 4));
            w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04, (byte)(program.Length / 2) });
            w.Write(program);
            w.Write(new byte[] { 0x0C, 0x00, 0x07, 0xD0 });
            w.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00 });
            WriteDone(w, 0xFD, 0, 0, 0);
        });
    }

    static byte[] Batch(byte[] message)
    {
        int headers = BitConverter.ToInt32(message, 0);
        string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
        return Execute(() => sql, new Dictionary<string, object>(), false);
    }

    static byte[] Rpc(byte[] message)
    {
        int pos = BitConverter.ToInt32(message, 0);
        int nameLength = BitConverter.ToUInt16(message, pos);
        // A name length of 0xFFFF means a procedure id follows. This stub reads every such call as
        // sp_executesql, while SQL Server dispatches on the id.
        string name = nameLength == 0xFFFF ? null : Encoding.Unicode.GetString(message, pos + 2, nameLength * 2);
        pos += 2 + (name == null ? 2 : nameLength * 2) + 2;
        List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
        while (pos < message.Length)
        {
            parameters.Add(ReadParameter(message, ref pos));
        }
        Dictionary<string, object> bound = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        if (name == null)
        {
            // sp_executesql: the statement, its declarations, then the parameters.
            foreach (KeyValuePair<string, object> p in parameters.Skip(2))
            {
                bound[p.Key] = p.Value;
            }
            return Execute(() => (string)parameters[0].Value, bound, true);
        }
        return Execute(() =>
        {
            Procedure procedure;
            if (!procedures.TryGetValue(name, out procedure))
            {
                throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
            }
            foreach (string declared in procedure.Parameters)
            {
                KeyValuePair<string, object> given = parameters.FirstOrDefault(p => string.Equals(p.Key, declared, StringComparison.OrdinalIgnoreCase));
                // A declared parameter that the call leaves out is bound as NULL. SQL Server
                // instead fails the call unless the procedure gives that parameter a default.
                bound[declared] = given.Key == null ? DBNull.Value : given.Value;
            }
            return procedure.Body;
        }, bound, true);
    }

    static KeyValuePair<string, object> ReadParameter(byte[] m, ref int pos)
    {
        string name = Encoding.Unicode.GetString(m, pos + 1, m[pos] * 2);
        pos += 1 + m[pos] * 2 + 1;
        byte type = m[pos++];
        object value;
        int length;
        switch (type)
        {
            case 0x26:
            case 0x6F:
                length = m[pos + 1];
                pos += 2;
                if (length == 0)
                {
                    value = DBNull.Value;
                }
                else if (type == 0x6F)
                {
                    value = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, pos)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, pos + 4) * 10 / 3.0));
                }
                else
                {
                    value = length == 4 ? (object)BitConverter.ToInt32(m, pos) : BitConverter.ToInt64(m, pos);
                }
                break;
            case 0xE7:
                pos += 2 + 5;
                length = BitConverter.ToUInt16(m, pos);
                pos += 2;
                value = length == 0xFFFF ? DBNull.Value : (object)Encoding.Unicode.GetString(m, pos, length);
                length = length == 0xFFFF ? 0 : length;
                break;
            case 0x63:
                pos += 4 + 5;
                length = BitConverter.ToInt32(m, pos);
                pos += 4;
                value = length < 0 ? DBNull.Value : (object)Encoding.Unicode.GetString(m, pos, length);
                length = Math.Max(length, 0);
                break;
            default:
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
        }
        pos += length;
        return new KeyValuePair<string, object>(name, value);
    }

    // Runs the statements on SQLite and answers with their result sets and counts, or with the error.
    static byte[] Execute(Func<string> statements, Dictionary<string, object> parameters, bool rpc)
    {
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        try
        {
            return Tokens(w =>
            {
                lock (db)
                {
                    using (SqliteCommand cmd = new SqliteCommand(Translate(statements()), db))
                    {
                        foreach (KeyValuePair<string, object> p in parameters)
                        {
                            cmd.Parameters.AddWithValue(p.Key, p.Value);
                        }
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0)
                                {
                                    WriteResult(w, reader, done);
                                }
                            } while (reader.NextResult());
                            if (reader.RecordsAffected >= 0)
                            {
                                WriteDone(w, done, 0x11, 0xC3, reader.RecordsAffected);
                            }
                        }
                    }
                }
                WriteEnd(w, rpc, 0);
            });
        }
        catch (Exception e)
        {
            return Tokens(w =>
            {
                byte[] text = Encoding.Unicode.GetBytes(e.Message);
                w.Write((byte)0xAA);
                w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
                // Every error is sent with number 50000, state 1 and severity 16. SQL Server sends
                // the real number and state of the error, for example 2812 for a missing
                // procedure.
                w.Write(50000);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)(text.Length / 2));
                w.Write(text);
                w.Write((short)0);
                w.Write(0);
                WriteEnd(w, rpc, 0x02);
            });
        }
    }

    static void WriteEnd(BinaryWriter w, bool rpc, ushort status)
    {
        if (rpc)
        {
            w.Write((byte)0x79);
            // The return status of an RPC is always 0 here. SQL Server returns the value of the
            // procedure's RETURN statement.
            w.Write(0);
            WriteDone(w, 0xFE, status, 0xE0, 0);
        }
        else
        {
            WriteDone(w, 0xFD, status, 0, 0);
        }
    }

    static void WriteDone(BinaryWriter w, byte token, ushort status, ushort command, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(count);
    }

    static void WriteResult(BinaryWriter w, SqliteDataReader reader, byte done)
    {
        string[] names = new string[reader.FieldCount];
        string[] declared = new string[reader.FieldCount];
        for (int i = 0; i < names.Length; i++)
        {
            names[i] = reader.GetName(i);
            declared[i] = reader.GetDataTypeName(i).ToUpperInvariant();
        }
        List<object[]> rows = new List<object[]>();
        while (reader.Read())
        {
            object[] row = new object[names.Length];
            reader.GetValues(row);
            rows.Add(row);
        }
        w.Write((byte)0x81);
        w.Write((ushort)names.Length);
        Type[] types = new Type[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            object sample = rows.Select(r => r[i]).FirstOrDefault(v => !(v is DBNull));
            bool wide = rows.Any(r => r[i] is long && (long)r[i] != (int)(long)r[i]);
            // Column types are guessed from SQLite's declared type name and the values in the
            // rows. A string column is always reported as nvarchar(4000), not with the length and
            // type the table declares.
            types[i] = declared[i].Contains("BIGINT") || wide ? typeof(long)
                : declared[i].Contains("INT") || sample is long ? typeof(int)
                : declared[i].Contains("DATE") || sample is DateTime ? typeof(DateTime)
                : sample is double ? typeof(double)
                : typeof(string);
            w.Write(0);
            w.Write((ushort)1);
            w.Write(types[i] == typeof(int) ? new byte[] { 0x26, 4 }
                : types[i] == typeof(long) ? new byte[] { 0x26, 8 }
                : types[i] == typeof(double) ? new byte[] { 0x6D, 8 }
                : types[i] == typeof(DateTime) ? new byte[] { 0x6F, 8 }
                : new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
            w.Write((byte)names[i].Length);
            w.Write(Encoding.Unicode.GetBytes(names[i]));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                WriteValue(w, types[i], row[i]);
            }
        }
        WriteDone(w, done, 0x11, 0xC1, rows.Count);
    }

    static void WriteValue(BinaryWriter w, Type type, object value)
    {
        if (value is DBNull)
        {
            w.Write(type == typeof(string) ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
        }
        else if (type == typeof(string))
        {
            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            w.Write((ushort)text.Length);
            w.Write(text);
        }
        else if (type == typeof(DateTime))
        {
            DateTime date = Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture);
            w.Write((byte)8);
            w.Write((int)(date.Date - new DateTime(1900, 1, 1)).TotalDays);
            w.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
        }
        else if (type == typeof(int))
        {
            w.Write((byte)4);
            w.Write(Convert.ToInt32(value));
        }
        else
        {
            w.Write((byte)8);
            if (type == typeof(long))
            {
                w.Write(Convert.ToInt64(value));
            }
            else
            {
                w.Write(Convert.ToDouble(value));
            }
        }
    }
}
