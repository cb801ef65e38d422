// Stand-in for SQL Server, used where no SQL Server can be had (Linux, CI). It is not SQL Server:
// it listens on a loopback port, speaks enough TDS 7.4 for Mono's System.Data.SqlClient (prelogin
// without encryption, LOGIN7 with a SQL login, SQL batches, RPC sp_executesql with typed parameters,
// transaction-manager requests, attention) and hands every statement to SQLite, one database file
// per database under the data folder. It rewrites only the T-SQL this project sends (Translator.cs).
//
//   dotnet run --project stubs/SqlServerStandIn -- [--port 1433] [--data folder] [--user brivo] [--password brivo]
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

public static class Program
{
    public static string DataFolder = "sqlserver-data";
    public static string User = "brivo";
    public static string Password = "brivo";
    public static bool Verbose;

    public static void Main(string[] args)
    {
        int port = 1433;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--data": DataFolder = args[i + 1]; break;
                case "--user": User = args[i + 1]; break;
                case "--password": Password = args[i + 1]; break;
                case "--verbose": Verbose = args[i + 1] == "1"; break;
            }
        }
        Directory.CreateDirectory(DataFolder);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, data in {Path.GetFullPath(DataFolder)}");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            var session = new Session(client);
            new Thread(session.Run) { IsBackground = true }.Start();
        }
    }

    public static void Log(string text)
    {
        if (Verbose)
            Console.WriteLine(text);
    }
}

/// <summary>
/// One client connection: TDS messages in, tokens out.
/// </summary>
public class Session
{
    const byte PacketSqlBatch = 1, PacketRpc = 3, PacketReply = 4, PacketAttention = 6, PacketTransaction = 14, PacketLogin = 16, PacketPrelogin = 18;

    readonly TcpClient client;
    readonly NetworkStream stream;
    int packetSize = 4096;
    Database database;
    byte[] transaction;
    static long transactionCounter;

    public Session(TcpClient client)
    {
        this.client = client;
        stream = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, message) = ReadMessage();
                if (message == null)
                    break;
                switch (type)
                {
                    case PacketPrelogin: Send(Prelogin()); break;
                    case PacketLogin: Send(Login(message)); break;
                    case PacketSqlBatch: Send(Batch(message)); break;
                    case PacketRpc: Send(Rpc(message)); break;
                    case PacketTransaction: Send(TransactionRequest(message)); break;
                    // Attention is only acknowledged with a DONE marked as attention. Nothing is
                    // cancelled, because each request here is answered in full before the next
                    // packet is read.
                    case PacketAttention: Send(new TokenWriter().Done(0x20, 0, 0).ToArray()); break;
                }
            }
        }
        catch (IOException) { }
        catch (Exception ex) { Console.WriteLine("session error: " + ex); }
        finally
        {
            database?.Release();
            client.Close();
        }
    }

    (byte, byte[]) ReadMessage()
    {
        var message = new MemoryStream();
        byte type = 0;
        while (true)
        {
            byte[] header = ReadExactly(8);
            if (header == null)
                return (0, null);
            type = header[0];
            int length = header[2] << 8 | header[3];
            byte[] body = ReadExactly(length - 8);
            if (body == null)
                return (0, null);
            message.Write(body);
            if ((header[1] & 1) != 0)
                return (type, message.ToArray());
        }
    }

    byte[] ReadExactly(int count)
    {
        var buffer = new byte[count];
        int read = 0;
        while (read < count)
        {
            int n = stream.Read(buffer, read, count - read);
            if (n == 0)
                return null;
            read += n;
        }
        return buffer;
    }

    void Send(byte[] data)
    {
        int max = packetSize - 8;
        int offset = 0;
        byte id = 1;
        do
        {
            int chunk = Math.Min(max, data.Length - offset);
            bool last = offset + chunk >= data.Length;
            var packet = new byte[chunk + 8];
            packet[0] = PacketReply;
            packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((chunk + 8) >> 8);
            packet[3] = (byte)(chunk + 8);
            // Bytes 4 and 5 of each reply header stay zero, where SQL Server sends the session's
            // SPID.
            packet[6] = id++;
            Buffer.BlockCopy(data, offset, packet, 8, chunk);
            stream.Write(packet);
            offset += chunk;
        } while (offset < data.Length);
    }

    static byte[] Prelogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off)
        var data = new List<byte>();
        byte[][] values = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0, 0, 0, 0 }, new byte[] { 0 } };
        int offset = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            data.Add((byte)i);
            data.Add((byte)(offset >> 8)); data.Add((byte)offset);
            data.Add((byte)(values[i].Length >> 8)); data.Add((byte)values[i].Length);
            offset += values[i].Length;
        }
        data.Add(0xFF);
        foreach (var v in values) data.AddRange(v);
        return data.ToArray();
    }

    byte[] Login(byte[] m)
    {
        int requested = BitConverter.ToInt32(m, 8);
        string Field(int at, bool password = false)
        {
            int offset = BitConverter.ToUInt16(m, at), length = BitConverter.ToUInt16(m, at + 2);
            var bytes = new byte[length * 2];
            Buffer.BlockCopy(m, offset, bytes, 0, bytes.Length);
            if (password)
                for (int i = 0; i < bytes.Length; i++)
                {
                    byte b = (byte)(bytes[i] ^ 0xA5);
                    bytes[i] = (byte)((b << 4 | b >> 4) & 0xFF);
                }
            return Encoding.Unicode.GetString(bytes);
        }
        string user = Field(40), password = Field(44, true), name = Field(68);
        var w = new TokenWriter();
        if (user != Program.User || password != Program.Password)
        {
            w.Error(18456, 14, $"Login failed for user '{user}'.");
            w.Done(0x02, 0, 0);
            return w.ToArray();
        }
        if (string.IsNullOrEmpty(name))
            name = "master";
        database = Database.Open(name);
        packetSize = requested >= 512 && requested <= 32767 ? requested : 4096;
        w.EnvChange(1, name, "master");
        w.EnvChangeBytes(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, Array.Empty<byte>());
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.LoginAck();
        w.Done(0, 0, 0);
        return w.ToArray();
    }

    static int SkipAllHeaders(byte[] m) => m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0;

    byte[] Batch(byte[] m)
    {
        string sql = Encoding.Unicode.GetString(m, SkipAllHeaders(m), m.Length - SkipAllHeaders(m));
        var w = new TokenWriter();
        database.Execute(sql, new Dictionary<string, object>(), w, false, this);
        return w.ToArray();
    }

    byte[] Rpc(byte[] m)
    {
        var r = new TdsReader(m, SkipAllHeaders(m));
        var w = new TokenWriter();
        int nameLength = r.UShort();
        // Only sp_executesql runs, whether it is named or sent as procedure ID 10. Every other
        // procedure gets error 2812, even ones SQL Server has.
        string procedure = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Chars(nameLength);
        r.UShort(); // option flags
        var parameters = new List<(string Name, object Value)>();
        while (!r.End)
        {
            string name = r.Chars(r.Byte());
            r.Byte(); // status flags
            parameters.Add((name, r.TypedValue()));
        }
        if (procedure != "sp_executesql" || parameters.Count == 0)
        {
            w.Error(2812, 16, $"Could not find stored procedure '{procedure}'.");
            w.Done(0x02, 0, 0);
            return w.ToArray();
        }
        var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        // The statement comes first and the parameter declaration second. The declaration is never
        // checked, so the RPC's own types alone decide each value.
        foreach (var p in parameters.Skip(2))
            values[p.Name] = p.Value;
        database.Execute((string)parameters[0].Value, values, w, true, this);
        return w.ToArray();
    }

    byte[] TransactionRequest(byte[] m)
    {
        int at = SkipAllHeaders(m);
        int request = BitConverter.ToUInt16(m, at);
        var w = new TokenWriter();
        // Only begin, commit and rollback do anything. Other transaction-manager requests just get
        // a DONE, and the isolation level and transaction name sent with a begin are not read.
        switch (request)
        {
            case 5: // begin
                database.Begin();
                transaction = BitConverter.GetBytes(Interlocked.Increment(ref transactionCounter));
                w.EnvChangeBytes(8, transaction, Array.Empty<byte>());
                break;
            case 7: // commit
                database.Commit();
                w.EnvChangeBytes(9, Array.Empty<byte>(), transaction ?? new byte[8]);
                transaction = null;
                break;
            case 8: // rollback
                database.Rollback();
                w.EnvChangeBytes(10, Array.Empty<byte>(), transaction ?? new byte[8]);
                transaction = null;
                break;
        }
        w.Done(0, 0, 0);
        return w.ToArray();
    }

    public void ChangeDatabase(string name, TokenWriter w)
    {
        string old = database.Name;
        database.Release();
        database = Database.Open(name);
        w.EnvChange(1, name, old);
    }
}
