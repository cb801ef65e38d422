// Stand-in for a shop scale, used where no scale can be had. It is not a scale: it listens on a
// loopback port, reads the frames Selvaren.Net.Workstation writes ("@#@", command byte, data,
// checksum, "##", every byte XORed with the key derived from the client's address; raw "~$#"
// commands; '^' keep-alive bytes; packed PLU frames), prints and keeps what it is sent, and answers
// framed as "DS" ... "##". Invoices come from a sales file (one sale a line, see the README); the
// number of them taken is kept beside it in served.txt, so a restarted stand-in serves only the rest:
//
//   dotnet run --project stubs/ScaleStandIn -- [--port 8899] [--sales sales.txt]
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ScaleStandIn;

public static class Program
{
    static readonly object Sync = new object();
    static string salesFile;
    static int served;        // invoices taken by the client (answered with "next"), kept in servedFile
    static string servedFile;
    static readonly List<string> Kept = new List<string>();
    static Encoding Text;

    public static void Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Text = Encoding.GetEncoding(1256);
        Console.OutputEncoding = Encoding.UTF8;
        int port = 8899;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            if (args[i] == "--sales") salesFile = args[i + 1];
        }
        if (salesFile != null)
        {
            servedFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(salesFile)), "served.txt");
            if (File.Exists(servedFile)) served = int.Parse(File.ReadAllText(servedFile));
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Print($"scale stand-in on 127.0.0.1:{port}, sales from {salesFile ?? "(none)"}, {served} taken");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Print(string line)
    {
        lock (Sync)
        {
            Console.WriteLine(line);
            Console.Out.Flush();
        }
    }

    /// <summary>
    /// The key Workstation.ComputeEncryptionKey derives from the client's own address text.
    /// </summary>
    public static byte Key(string address)
    {
        int sum = 0;
        for (int i = 0; i < address.Length; i++)
            if (address[i] != '.') sum += i * (address[i] - 48);
        return (byte)(sum % 255);
    }

    static void Serve(TcpClient client)
    {
        string peer = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
        byte key = Key(peer);
        var stream = client.GetStream();
        var frame = new List<byte>();
        var buffer = new byte[4096];
        try
        {
            while (true)
            {
                int n = stream.Read(buffer, 0, buffer.Length);
                if (n == 0) break;
                for (int i = 0; i < n; i++)
                {
                    // The keep-alive '^' goes out unencrypted between frames.
                    if (frame.Count == 0 && buffer[i] == (byte)'^') continue;
                    frame.Add((byte)(buffer[i] ^ key));
                }
                if (frame.Count < 2 || frame[^1] != '#' || frame[^2] != '#') continue;
                Thread.Sleep(30);
                if (stream.DataAvailable) continue;
                string answer = Handle(peer, frame.ToArray());
                frame.Clear();
                if (answer == null) continue;
                byte[] bytes = Text.GetBytes(answer);
                for (int i = 0; i < bytes.Length; i++) bytes[i] ^= key;
                stream.Write(bytes);
            }
        }
        catch (IOException) { }
        client.Close();
    }

    /// <summary>
    /// One frame in, the answer out.
    /// </summary>
    static string Handle(string peer, byte[] frame)
    {
        string body = Text.GetString(frame, 0, frame.Length - 2);
        void Show(string what) => Print($"[{peer}] {what}");
        if (body.StartsWith("~$#"))
        {
            string settings = body[..^1]; // without the checksum
            Show((settings[3] == 'g' ? "system settings: " : "printer settings: ") + settings);
            Keep(settings);
            return "DSOK##";
        }
        if (!body.StartsWith("@#@") || body.Length < 4)
        {
            Show("unknown frame: " + body);
            return "DSERR##";
        }
        char command = body[3];
        string data = body.Length > 5 ? body[4..^1] : ""; // frames longer than four bytes carry a checksum
        switch ((int)command)
        {
            case 118: Show("date and time: " + data); Keep("time " + data); return "DSOK##";
            case 105:
                Show("users: " + string.Join(", ", data.Split('#', StringSplitOptions.RemoveEmptyEntries).Select(u => u.Replace('@', '/'))));
                Keep("users " + data);
                return "DSOK##";
            case 74: Show("message: " + data); Keep("message " + data); return "DSJ##";
            case 49: Show("invoice number reset"); Keep("reset"); return "DSOK##";
            case 109: Show("memory map: " + data); Keep("map " + data); return "DSOK##";
            case 110: Show("memory map " + (data == "1" ? "enabled" : "disabled")); return "DSOK##";
            case 100: Show("PLU: " + data); Keep("plu " + data); return "DSOK##";
            case 'e':
            case 'r':
                {
                    int newline = data.IndexOf('\n');
                    Show($"PLU pack {data[..newline]}{(command == 'r' ? " (last)" : "")}: {data[(newline + 1)..]}");
                    Keep("plu " + data[(newline + 1)..]);
                    return command == 'r' ? $"DS{Count("plu ")}##" : "DSOK##";
                }
            case 113: return $"DS1\n{LastUser()}\n0##";
            case 68: return "DS1\n100##";
            case 55: return "DS" + (Count("plu ") > 0 ? Kept.Last(k => k.StartsWith("plu "))[4..] : "OK") + "##";
            case 56: case 57: return "DSOK##";
            case 67: return $"DS{Sales().Sum(s => s.Total)}\n{Sales().Sum(s => s.Weight)}\n{Sales().Count}##";
            case 65: case 66: return "DSREPORT\r" + string.Join("\r", Sales().SelectMany(s => s.Lines)) + "\rG##";
            case 69: case 72: return "G##";
            case 60: case 61: case 62: return Invoice(peer, command);
        }
        Show($"command {(int)command}: {data}");
        return "DSOK##";
    }

    static void Keep(string what) { lock (Sync) Kept.Add(what); }
    static int Count(string prefix) { lock (Sync) return Kept.Count(k => k.StartsWith(prefix)); }
    static string LastUser()
    {
        lock (Sync)
        {
            string users = Kept.LastOrDefault(k => k.StartsWith("users "));
            return users == null ? "" : users[6..].Split('@')[0];
        }
    }

    /// <summary>
    /// The first request, the next one after a success, the same one again after a failure.
    /// </summary>
    static string Invoice(string peer, char command)
    {
        List<Sale> sales = Sales();
        lock (Sync)
        {
            if (command == 61 && served < sales.Count)
            {
                served++;
                if (servedFile != null) File.WriteAllText(servedFile, served.ToString());
            }
            if (served >= sales.Count) return "DSNO##";
            Print($"[{peer}] invoice {sales[served].Serial} ({(command == 60 ? "first" : command == 61 ? "next" : "again")})");
            return sales[served].Record;
        }
    }

    record Sale(int Serial, string Record, long Total, long Weight, List<string> Lines);

    /// <summary>
    /// serial;receipt;user;persian date,time;scale name;scale number;type;product,name,price,quantity,unit[,discount,tax,tax amount]|...
    /// </summary>
    static List<Sale> Sales()
    {
        var sales = new List<Sale>();
        if (salesFile == null || !File.Exists(salesFile)) return sales;
        foreach (string line in File.ReadAllLines(salesFile, Encoding.UTF8).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
        {
            string[] f = line.Split(';');
            var records = new List<string>();
            long total = 0, weight = 0, tax = 0;
            int row = 0;
            var report = new List<string>();
            foreach (string item in f[7].Split('|'))
            {
                string[] p = item.Split(',');
                long price = long.Parse(p[2]), quantity = long.Parse(p[3]);
                bool weighed = p[4] == "W";
                total += weighed ? price * quantity / 1000 : price * quantity;
                if (weighed) weight += quantity;
                long lineTax = p.Length > 7 ? long.Parse(p[7]) : 0;
                tax += lineTax;
                records.Add(string.Join("\n", row++, p[0], p[1], p[2], p[3], p[4], p.Length > 5 ? p[5] : "0", p.Length > 6 ? p[6] : "0", lineTax));
                report.Add(string.Join(",", p[0], p[1], p[2], p.Length > 5 ? p[5] : "0", p[3], p[4]));
            }
            string header = string.Join("\n", "H", f[2], f[0], f[1], f[3], f[4], f[5], 0, total, weight, records.Count, tax, 0, records.Count, f[1], f[6]);
            sales.Add(new Sale(int.Parse(f[0]), "DS" + header + "DS" + string.Join("DS", records) + "D##", total, weight, report));
        }
        return sales;
    }
}
