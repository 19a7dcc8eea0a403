// Stand-in for the engine's player executable: starts the host on the first scene and reads input lines until quit.
using System;

namespace EnginePlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The player keeps its preferences in a file from one start to the next.
            UnityEngine.PlayerPrefs.FilePath = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "prefs");
            try
            {
                string first = System.Array.Find(args, a => !a.StartsWith("--")) ?? Scenes.First;
                if (!Scenes.Table.ContainsKey(first))
                {
                    Console.WriteLine(Host.UnknownScene(first));
                    return 1;
                }
                Host host = new Host(first);
                string line;
                while (!host.QuitRequested && (line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "quit")
                    {
                        break;
                    }
                    string output = host.Execute(line);
                    if (output.Length > 0)
                    {
                        Console.WriteLine(output.TrimEnd('\n'));
                    }
                }
                UnityEngine.PlayerPrefs.Save();
            }
            finally
            {
                UnityEngine.PlayerPrefs.FilePath = null;
            }
            return 0;
        }
    }
}
