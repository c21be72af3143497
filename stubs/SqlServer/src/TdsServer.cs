// Stand-in for Microsoft SQL Server, which can't be had here; not part of the product.
// A small TDS 7.4 server on 127.0.0.1 that answers the stored procedures the load balancer calls
// (sel_urls, sel_accountServers, ins_LoadBalancerLog, sel_accountId, sel_accountValidity) over the
// tables of one DataSet XML file, which it writes back after each insert.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        private readonly TcpListener _listener;
        private readonly string _dataFile;
        private readonly DataSet _data = new DataSet();
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public TdsServer(int port, string dataFile)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _dataFile = dataFile;
            _data.ReadXml(dataFile);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_clients)
                foreach (TcpClient client in _clients)
                    client.Close();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_clients)
                        _clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte type;
                byte[] message;
                while ((message = ReadMessage(stream, out type)) != null)
                {
                    MemoryStream reply = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(reply, Encoding.Unicode);
                    // Any login is acknowledged without checking user name or password, and every
                    // other message, SQL batches included, gets a bare DONE without being run; SQL
                    // Server refuses a wrong login and executes a batch's text.
                    if (type == 0x12)
                        WritePreLogin(w);
                    else if (type == 0x10)
                        WriteLoginAck(w);
                    else if (type == 0x03)
                        Execute(message, w);
                    else
                        WriteDone(w, 0xFD, type == 0x06 ? (ushort)0x20 : (ushort)0, 0, 0);
                    Send(stream, reply.ToArray());
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (_clients)
                    _clients.Remove(client);
                client.Close();
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            type = 0;
            while (true)
            {
                byte[] header = ReadExact(stream, 8);
                if (header == null)
                    return null;
                type = header[0];
                byte[] body = ReadExact(stream, ((header[2] << 8) | header[3]) - 8);
                if (body == null)
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        private static byte[] ReadExact(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    return null;
            return buffer;
        }

        private static void Send(Stream stream, byte[] payload)
        {
            const int chunk = 4088;
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < payload.Length; offset += chunk, packetId++)
            {
                int length = Math.Min(chunk, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId;
                Array.Copy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
            }
        }

        private static void WritePreLogin(BinaryWriter w)
        {
            // Options: version, encryption (2 = not supported, so the login goes without TLS),
            // instance (0 = matches), thread id, MARS; each is token, offset and length (big-endian).
            byte[][] data = { new byte[] { 12, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++)
            {
                w.Write((byte)i);
                w.Write(new byte[] { (byte)(offset >> 8), (byte)offset, 0, (byte)data[i].Length });
                offset += data[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] option in data)
                w.Write(option);
        }

        private static void WriteLoginAck(BinaryWriter w)
        {
            // ENVCHANGE database, then ENVCHANGE collation (Latin1, sort id 52: code page 1252),
            // which the client needs to send varchar parameters.
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + 2 * "Viper".Length + 1 + 2 * "master".Length));
            w.Write((byte)1);
            WriteBVarChar(w, "Viper");
            WriteBVarChar(w, "master");
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write(new byte[] { 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });
            // LOGINACK: interface, TDS 7.4, program name and version.
            string program = "SQL Server stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + 2 * program.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(w, program);
            w.Write(new byte[] { 12, 0, 0, 0 });
            WriteDone(w, 0xFD, 0, 0, 0);
        }

        private void Execute(byte[] message, BinaryWriter w)
        {
            int p = BitConverter.ToInt32(message, 0);
            int nameLength = BitConverter.ToUInt16(message, p);
            p += 2;
            string procedure = Encoding.Unicode.GetString(message, p, nameLength * 2);
            p += nameLength * 2 + 2;
            Dictionary<string, object> parameters = ReadParameters(message, p);

            lock (_data)
            {
                switch (procedure)
                {
                    case "sel_urls":
                        WriteRows(w, _data.Tables["Urls"].Select(), "urlId", "url");
                        break;
                    case "sel_accountServers":
                        WriteRows(w, _data.Tables["AccountServers"].Select(), "accountId", "url");
                        break;
                    case "sel_accountId":
                        WriteRows(w, Find("Accounts", "username", parameters["@username"], "password", parameters["@password"]), "accountId");
                        break;
                    case "sel_accountValidity":
                        List<object[]> validity = new List<object[]>();
                        foreach (DataRow account in Find("Accounts", "accountId", parameters["@accountId"]))
                            validity.Add(new object[] { DateTime.Parse((string)account["validUntil"]) >= DateTime.Today ? 1 : 0 });
                        WriteResult(w, new[] { "valid" }, validity);
                        break;
                    case "ins_LoadBalancerLog":
                        DataTable log = _data.Tables["LoadBalancerLog"] ?? _data.Tables.Add("LoadBalancerLog");
                        DataRow row = log.NewRow();
                        foreach (KeyValuePair<string, object> parameter in parameters)
                        {
                            string column = parameter.Key.TrimStart('@');
                            if (!log.Columns.Contains(column))
                                log.Columns.Add(column);
                            row[column] = parameter.Value is DateTime ? ((DateTime)parameter.Value).ToString("s") : Convert.ToString(parameter.Value);
                        }
                        log.Rows.Add(row);
                        _data.WriteXml(_dataFile);
                        WriteDone(w, 0xFF, 0x11, 0xC3, 1);
                        break;
                    default:
                        WriteError(w, 2812, "Could not find stored procedure '" + procedure + "'.");
                        WriteDone(w, 0xFE, 0x02, 0xE0, 0);
                        return;
                }
            }
            // The return status is always 0 here, unlike SQL Server, where it is the value the
            // procedure returns.
            w.Write((byte)0x79);
            w.Write(0);
            WriteDone(w, 0xFE, 0, 0xE0, 0);
        }

        private DataRow[] Find(string table, params object[] columnsAndValues)
        {
            List<DataRow> found = new List<DataRow>();
            foreach (DataRow row in _data.Tables[table].Rows)
            {
                bool match = true;
                for (int i = 0; i < columnsAndValues.Length; i += 2)
                    match &= Convert.ToString(row[(string)columnsAndValues[i]]) == Convert.ToString(columnsAndValues[i + 1]);
                if (match)
                    found.Add(row);
            }
            return found.ToArray();
        }

        private static Dictionary<string, object> ReadParameters(byte[] m, int p)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (p < m.Length)
            {
                string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                p += 1 + m[p] * 2 + 1;
                byte type = m[p++];
                object value = null;
                int length;
                switch (type)
                {
                    case 0x26: // INTN
                        length = m[p + 1];
                        p += 2;
                        if (length == 4) value = BitConverter.ToInt32(m, p);
                        else if (length == 8) value = BitConverter.ToInt64(m, p);
                        else if (length == 2) value = BitConverter.ToInt16(m, p);
                        else if (length == 1) value = m[p];
                        break;
                    case 0x6F: // DATETIMN: days since 1900-01-01, then 1/300 seconds
                        length = m[p + 1];
                        p += 2;
                        if (length == 8)
                            value = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, p)).AddMilliseconds(BitConverter.ToInt32(m, p + 4) * 10 / 3.0);
                        break;
                    case 0xA7: // BIGVARCHAR
                    case 0xE7: // NVARCHAR
                        length = BitConverter.ToUInt16(m, p + 7);
                        p += 9;
                        if (length == 0xFFFF)
                            length = 0;
                        else
                            value = (type == 0xE7 ? Encoding.Unicode : Encoding.GetEncoding(1252)).GetString(m, p, length);
                        break;
                    default:
                        // Only INTN, DATETIMN, BIGVARCHAR and NVARCHAR parameters are read, while
                        // SQL Server accepts the other TDS types as well.
                        throw new NotSupportedException("Parameter type 0x" + type.ToString("X2"));
                }
                p += length;
                parameters[name] = value;
            }
            return parameters;
        }

        private static void WriteRows(BinaryWriter w, DataRow[] rows, params string[] columns)
        {
            List<object[]> values = new List<object[]>();
            foreach (DataRow row in rows)
            {
                object[] record = new object[columns.Length];
                for (int i = 0; i < columns.Length; i++)
                    record[i] = columns[i] == "url" ? (object)Convert.ToString(row[columns[i]]) : Convert.ToInt32(row[columns[i]]);
                values.Add(record);
            }
            WriteResult(w, columns, values);
        }

        /// <summary>
        /// COLMETADATA, a ROW for each record and DONEINPROC; a column is int when its first value is,
        /// nvarchar otherwise.
        /// </summary>
        private static void WriteResult(BinaryWriter w, string[] columns, List<object[]> rows)
        {
            w.Write((byte)0x81);
            w.Write((ushort)columns.Length);
            bool[] isInt = new bool[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                // Column types come from the first row, and an empty result has only int columns,
                // unlike SQL Server, whose metadata follows the procedure's result columns whether
                // rows come or not.
                isInt[i] = rows.Count == 0 || rows[0][i] is int;
                w.Write(0);
                w.Write((ushort)0x0001);
                if (isInt[i])
                    w.Write(new byte[] { 0x26, 4 });
                else
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                }
                WriteBVarChar(w, columns[i]);
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < columns.Length; i++)
                {
                    if (isInt[i])
                    {
                        w.Write((byte)4);
                        w.Write((int)row[i]);
                    }
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes((string)row[i]);
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                }
            }
            WriteDone(w, 0xFF, 0x11, 0xC1, rows.Count);
        }

        private static void WriteError(BinaryWriter w, int number, string text)
        {
            string server = "127.0.0.1";
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + 2 * text.Length + 1 + 2 * server.Length + 1 + 4));
            w.Write(number);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
            WriteBVarChar(w, server);
            WriteBVarChar(w, "");
            w.Write(1);
        }

        private static void WriteDone(BinaryWriter w, byte token, ushort status, ushort command, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        private static void WriteBVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
