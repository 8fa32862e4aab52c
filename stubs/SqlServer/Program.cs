// Stand-in for SQL Server, for tests and tries on a machine that has none. It listens on
// 127.0.0.1, speaks the part of the TDS protocol that SqlClient uses here (prelogin, login,
// SQL batches and sp_executesql calls) and runs each statement on one SQLite database that all
// connections share, created from the schema file when it starts.
// Usage: SqlServerStub PORT SCHEMA_FILE
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

// Accepts SqlClient connections on the loopback port and answers each TDS request from one
// in-memory SQLite database built from the schema file. Statements therefore run as SQLite SQL
// rather than T-SQL, and all connections take turns on that database through a lock.
const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
var epoch = new DateTime(1900, 1, 1);
byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

var db = new SqliteConnection("Data Source=:memory:");
db.Open();
using (var schema = db.CreateCommand())
{
    schema.CommandText = File.ReadAllText(args[1]);
    schema.ExecuteNonQuery();
}
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

void Serve(TcpClient client)
{
    using var stream = client.GetStream();
    try
    {
        while (true)
        {
            var (type, request) = Receive(stream);
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply, Encoding.Unicode);
            if (type == 0x12)
                // PRELOGIN: VERSION and ENCRYPTION options, then their data; 2 = encryption not supported.
                w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
            else if (type == 0x10)
                Login(w);
            else if (type == 0x01)
            {
                int headers = BitConverter.ToInt32(request, 0);
                Execute(w, Encoding.Unicode.GetString(request, headers, request.Length - headers), new(), 0xFD);
            }
            else if (type == 0x03)
            {
                var r = new BinaryReader(new MemoryStream(request), Encoding.Unicode);
                r.ReadBytes(r.ReadInt32() - 4 + 6); // the rest of ALL_HEADERS, 0xFFFF, the proc id and the option flags
                var statement = (string)ReadParameter(r).Value;
                ReadParameter(r); // the declaration list
                var parameters = new List<KeyValuePair<string, object>>();
                while (r.BaseStream.Position < request.Length)
                    parameters.Add(ReadParameter(r));
                Execute(w, statement, parameters, 0xFE);
            }
            Send(stream, reply.ToArray());
        }
    }
    catch (EndOfStreamException) { }
    catch (IOException) { }
}

static (byte, byte[]) Receive(Stream stream)
{
    var payload = new MemoryStream();
    var header = new byte[8];
    do
    {
        stream.ReadExactly(header);
        var body = new byte[(header[2] << 8 | header[3]) - 8];
        stream.ReadExactly(body);
        payload.Write(body);
    } while ((header[1] & 0x01) == 0);
    return (header[0], payload.ToArray());
}

static void Send(Stream stream, byte[] data)
{
    int offset = 0;
    for (byte id = 1; ; id++)
    {
        int size = Math.Min(4088, data.Length - offset);
        bool last = offset + size == data.Length;
        stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, id, 0 });
        stream.Write(data, offset, size);
        offset += size;
        if (last) return;
    }
}

// Any login is accepted, because the login packet is never read, whereas SQL Server checks the
// credentials and refuses a wrong login.
void Login(BinaryWriter w)
{
    // ENVCHANGE: the SQL collation, which SqlClient needs for parameterised commands.
    w.Write((byte)0xE3); w.Write((short)8); w.Write((byte)7);
    w.Write((byte)5); w.Write(collation); w.Write((byte)0);
    // LOGINACK: TDS 7.4 and the server's name and version.
    const string name = "SqlServerStub";
    w.Write((byte)0xAD); w.Write((short)(10 + name.Length * 2)); w.Write((byte)1);
    w.Write(new byte[] { 0x74, 0, 0, 4 });
    w.Write((byte)name.Length); w.Write(name.ToCharArray());
    w.Write(new byte[] { 1, 0, 0, 0 });
    Done(w, 0xFD, 0, 0);
}

KeyValuePair<string, object> ReadParameter(BinaryReader r)
{
    var name = new string(r.ReadChars(r.ReadByte()));
    r.ReadByte(); // status flags
    // Only NVARCHAR and DATETIMN parameters are read, whereas SQL Server takes every parameter
    // type; any other type throws NotSupportedException, which Serve's catch blocks do not handle.
    byte type = r.ReadByte();
    object value = DBNull.Value;
    if (type == 0xE7) // NVARCHAR: max length, collation, then the value's length in bytes
    {
        r.ReadBytes(7);
        int length = r.ReadUInt16();
        if (length != 0xFFFF)
            value = Encoding.Unicode.GetString(r.ReadBytes(length));
    }
    else if (type == 0x6F) // DATETIMN: days since 1900-01-01, then 1/300 seconds since midnight
    {
        r.ReadByte();
        if (r.ReadByte() == 8)
            value = epoch.AddDays(r.ReadInt32()).AddTicks(r.ReadUInt32() * 100000L / 3).ToString(DateFormat);
    }
    else
        throw new NotSupportedException($"TDS type 0x{type:X2}");
    return new(name, value);
}

void Execute(BinaryWriter w, string sql, List<KeyValuePair<string, object>> parameters, byte doneToken)
{
    long count = 0;
    try
    {
        lock (db)
        {
            using var command = db.CreateCommand();
            command.CommandText = sql;
            foreach (var parameter in parameters)
                command.Parameters.AddWithValue(parameter.Key, parameter.Value);
            using var reader = command.ExecuteReader();
            if (reader.FieldCount > 0)
                count = WriteRows(w, reader);
            else
                count = reader.RecordsAffected;
        }
        Done(w, doneToken, 0x10, count);
    }
    catch (Exception e)
    {
        // Every failure is reported as error 50000 at severity 16 with the exception's text,
        // unlike SQL Server, which gives each kind of error its own number.
        w.BaseStream.SetLength(0);
        string message = e.Message;
        w.Write((byte)0xAA); w.Write((short)(14 + message.Length * 2));
        w.Write(50000); w.Write((byte)1); w.Write((byte)16);
        w.Write((short)message.Length); w.Write(message.ToCharArray());
        w.Write((byte)0); w.Write((byte)0); w.Write(0);
        Done(w, doneToken, 0x02, 0);
    }
}

long WriteRows(BinaryWriter w, SqliteDataReader reader)
{
    // Columns declared datetime go out as DATETIMN, every other column as NVARCHAR text.
    var dates = new bool[reader.FieldCount];
    w.Write((byte)0x81); w.Write((short)reader.FieldCount);
    for (int i = 0; i < reader.FieldCount; i++)
    {
        dates[i] = reader.GetDataTypeName(i).StartsWith("datetime", StringComparison.OrdinalIgnoreCase);
        w.Write(0); w.Write((short)1);
        if (dates[i])
            w.Write(new byte[] { 0x6F, 8 });
        else
        {
            w.Write((byte)0xE7); w.Write((short)8000); w.Write(collation);
        }
        var name = reader.GetName(i);
        w.Write((byte)name.Length); w.Write(name.ToCharArray());
    }
    long rows = 0;
    for (; reader.Read(); rows++)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            if (dates[i] && reader.IsDBNull(i))
                w.Write((byte)0);
            else if (dates[i])
            {
                var date = DateTime.Parse(reader.GetString(i), CultureInfo.InvariantCulture);
                w.Write((byte)8); w.Write((date.Date - epoch).Days);
                w.Write((uint)Math.Round(date.TimeOfDay.Ticks * 3 / 100000.0));
            }
            else if (reader.IsDBNull(i))
                w.Write((ushort)0xFFFF);
            else
            {
                var text = Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
                w.Write((ushort)(text.Length * 2)); w.Write(text.ToCharArray());
            }
        }
    }
    return rows;
}

static void Done(BinaryWriter w, byte token, short status, long count)
{
    w.Write(token); w.Write(status); w.Write((short)0); w.Write(count);
}
