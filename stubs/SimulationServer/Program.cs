// Stand-in for the elevator simulation server: it makes up nothing. It accepts one client on
// 127.0.0.1:PORT, sends it each line of its own stdin (100 ms apart), prints each line the client
// sends, and exits when the client disconnects.
using System.Net;
using System.Net.Sockets;

int port = args.Length > 0 ? int.Parse(args[0]) : 10815;
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{port}");
using TcpClient client = listener.AcceptTcpClient();
listener.Stop();
NetworkStream stream = client.GetStream();
var writer = new StreamWriter(stream) { AutoFlush = true };
new Thread(() => {
    try {
        string line;
        while ((line = Console.ReadLine()) != null) {
            writer.Write(line + "\n");
            Thread.Sleep(100);
        }
    } catch (IOException) { }
}) { IsBackground = true }.Start();
var reader = new StreamReader(stream);
try {
    string sent;
    while ((sent = reader.ReadLine()) != null) Console.WriteLine(sent);
} catch (IOException) { }
