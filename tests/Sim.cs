// Runs the example's scene in a fresh working directory, with a TcpListener playing the server.
using System.Net;
using System.Net.Sockets;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Sim : IDisposable {
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly List<string> received = new List<string>();
    TcpClient peer;
    StreamWriter writer;
    public readonly string Dir = Directory.CreateTempSubdirectory("elevator").FullName;
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    // prefs: lines of playerprefs.txt; by default the quality test is done and the port is the listener's.
    public Sim(params string[] prefs) {
        listener.Start();
        Directory.SetCurrentDirectory(Dir);
        File.WriteAllLines("playerprefs.txt", prefs.Length > 0 ? prefs : new[] { "int\tPerformance\t1", "int\tport\t" + Port });
        Scene.Build();
    }

    public T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    public void Frames(int n) {
        for (int i = 0; i < n; i++) Commands.Frame();
    }

    public void Seconds(float s) => Frames((int)Math.Round(s / Time.deltaTime));

    public void Do(params string[] commands) {
        foreach (string c in commands) {
            Commands.Apply(c);
            Frames(1);
        }
    }

    // Runs frames until the client has connected, and accepts it.
    public void Accept() {
        Task<TcpClient> accepting = listener.AcceptTcpClientAsync();
        for (int i = 0; i < 500 && !accepting.IsCompleted; i++) {
            Frames(1);
            Thread.Sleep(5);
        }
        peer = accepting.Result;
        writer = new StreamWriter(peer.GetStream()) { AutoFlush = true };
        var reader = new StreamReader(peer.GetStream());
        new Thread(() => {
            try {
                for (string line; (line = reader.ReadLine()) != null;) lock (received) received.Add(line);
            } catch (IOException) { }
        }) { IsBackground = true }.Start();
        Frames(5);
    }

    // Sends each line and runs frames until the client has read it, as the server's pause does.
    public void Send(params string[] lines) {
        foreach (string line in lines) {
            writer.Write(line + "\n");
            Thread.Sleep(15);
            Frames(3);
        }
    }

    // The action types the client has sent so far, with their INFO1 and INFO2.
    public List<string> Sent() {
        Thread.Sleep(50);
        lock (received) return received.Select(l => l.Replace("<CLIENT><ACTIONTYPE>", "").Replace("</ACTIONTYPE><INFO1>", " ")
            .Replace("</INFO1><INFO2>", " ").Replace("</INFO2></CLIENT>", "")).ToList();
    }

    public void Dispose() {
        peer?.Close();
        listener.Stop();
    }
}
