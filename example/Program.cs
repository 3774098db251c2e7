// The start: does the host's part, running the app's frames and handing it the typed commands.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program {
    static void Main() {
        // baseImageURL is rebuilt because Config derived it from the default baseURL.
        Config.baseURL = Environment.GetEnvironmentVariable("SERVER_URL") ?? Config.baseURL;
        Config.baseImageURL = Config.baseURL + "/images";
        Host.dataPath = Environment.GetEnvironmentVariable("APP_DATA") ?? Path.Combine(Path.GetTempPath(), "textbook-app");
        Scenes.Register();
        // Only records the name; the scene is built at the end of the first frame.
        SceneManager.LoadScene("Startup");

        var lines = new BlockingCollection<string>();
        // Reading stdin on its own thread keeps frames running while no line is typed; end of
        // input completes the collection.
        new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        Commands.step = () => {
            Host.Frame();
            Thread.Sleep(33);
        };
        // At most one command runs per pass and a frame follows every pass; the loop ends on quit,
        // or once input has ended and every line was taken.
        while (!Host.quit && !lines.IsCompleted) {
            string command;
            if (lines.TryTake(out command)) {
                string output = Commands.Run(command);
                if (output != "") {
                    Console.WriteLine(output);
                }
            }
            Commands.step();
        }
    }
}
