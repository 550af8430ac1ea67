// The host's frame loop: builds the scene, then runs frames in real time and applies the commands
// read from stdin at the next frame, until the program quits.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program {
    public static void Main() {
        Scene.Build();
        var commands = new ConcurrentQueue<string>();
        new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Enqueue(line);
        }) { IsBackground = true }.Start();
        while (!Host.HasQuit) {
            while (commands.TryDequeue(out string line)) Commands.Apply(line);
            Commands.Frame();
            Thread.Sleep(20);
        }
    }
}
