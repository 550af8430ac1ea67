// Runs the example's scene in a fresh working directory, with a TcpListener playing the server.
using System.Net;
using System.Net.Sockets;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Sim : IDisposable {
    /// <summary>
    /// Port 0 lets the system pick a free port; Port is valid only after Start.
    /// </summary>
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly List<string> received = new List<string>();
    TcpClient peer;
    StreamWriter writer;
    public readonly string Dir = Directory.CreateTempSubdirectory("elevator").FullName;
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    // The settings point the client at the listener; unless this is the first start, the quality test is done.
    // The client reads each line on the thread pool, which the test's own thread must not starve.
    public Sim(bool firstStart = false) {
        ThreadPool.SetMinThreads(8, 8);
        listener.Start();
        Directory.SetCurrentDirectory(Dir);
        // The scene reads this tab-separated file from the current directory.
        File.WriteAllText("playerprefs.txt", "int\tport\t" + Port + (firstStart ? "" : "\nint\tPerformance\t1"));
        Scene.Build();
        // Seeding after the scene is built keeps random passengers the same on every run.
        UnityEngine.Random.InitState(7);
    }

    public const string Setup = "<SERVER><SETUP/><NUMFLOORS>3</NUMFLOORS><NUMELEVATORS>1</NUMELEVATORS><DOORLEFT_0>1</DOORLEFT_0><DOORRIGHT_0>0</DOORRIGHT_0>"
        + "<ENTRANCE_0_0/><SIDE_0_0>0</SIDE_0_0><ENTRANCE_0_1/><SIDE_0_1>0</SIDE_0_1><ENTRANCE_0_2/><SIDE_0_2>0</SIDE_0_2></SERVER>";

    // An UPDATE of elevator 0 at the given time and height, with more elements as they stand in the line.
    public static string Update(int ms, float height, string more = "") =>
        $"<SERVER><UPDATE/><TIMESTAMP_MS>{ms}</TIMESTAMP_MS><HEIGHT_0>{height.ToString(System.Globalization.CultureInfo.InvariantCulture)}</HEIGHT_0>{more}</SERVER>";

    public T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    public void Frames(int n) {
        for (int i = 0; i < n; i++) Commands.Frame();
    }

    /// <summary>
    /// Rounds to whole frames, so with a 0.02 s delta, 14 s is 700 frames.
    /// </summary>
    public void Seconds(float s) => Frames((int)Math.Round(s / Time.deltaTime));

    public void Do(params string[] commands) {
        foreach (string c in commands) {
            Commands.Apply(c);
            Frames(2);
        }
    }

    // Runs frames until the client has connected, and accepts it.
    public void Accept() {
        Task<TcpClient> accepting = listener.AcceptTcpClientAsync();
        // At most 500 tries; after that Result blocks until a client connects.
        for (int i = 0; i < 500 && !accepting.IsCompleted; i++) {
            Frames(1);
            Thread.Sleep(5);
        }
        peer = accepting.Result;
        writer = new StreamWriter(peer.GetStream()) { AutoFlush = true };
        var reader = new StreamReader(peer.GetStream());
        // A background reader collects lines so the client's writes never stall. Closing the peer
        // ends it with null or an IOException.
        new Thread(() => {
            try {
                for (string line; (line = reader.ReadLine()) != null;) lock (received) received.Add(line);
            } catch (IOException) { }
        }) { IsBackground = true }.Start();
        // A few more frames let the client finish its connect handling.
        for (int i = 0; i < 5; i++) {
            Thread.Sleep(10);
            Frames(1);
        }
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
        // Gives the reader thread time to take in lines still in flight.
        Thread.Sleep(50);
        // For example, a 300 action with INFO1 0 and INFO2 80 becomes "300 0 80".
        lock (received) return received.Select(l => l.Replace("<CLIENT><ACTIONTYPE>", "").Replace("</ACTIONTYPE><INFO1>", " ")
            .Replace("</INFO1><INFO2>", " ").Replace("</INFO2></CLIENT>", "")).ToList();
    }

    public void Dispose() {
        // Peer is null when Accept was never called.
        peer?.Close();
        listener.Stop();
    }
}
