// The start: does Unity's part (the Auth scene, the frame loop) and runs the game server with one player
// signed in through the sign-in panel, printing the game's log until stopped.
// dotnet run --project example -- http://127.0.0.1:PORT NICK PASSWORD
using System;
using System.IO;
using System.Threading;
using NetManager;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAACAAAAAQCAYAAAB3AH1ZAAAAF0lEQVR42mNgGAWjYBSMglEwCkbBSAcACBAAAb475JcAAAAASUVORK5CYII=";

        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: dotnet run --project example -- <backend address> <nick> <password>");
                return;
            }
            // the skin pictures the game server reads (c:\Skins\<type>\<id>.png beside it) are art that is not in the
            // repository: blank placeholders for the backend stand-in's skins
            foreach (string type in new[] { "jackets", "trousers", "hats", "eyes", "hairs" })
            {
                Directory.CreateDirectory(Path.Combine(@"c:\Skins\", type));
                for (int id = 1; id <= 16; id++)
                {
                    string path = Path.Combine(@"c:\Skins\", type, id + ".png");
                    if (!File.Exists(path)) File.WriteAllBytes(path, Convert.FromBase64String(BlankPng));
                }
            }
            Engine.Reset();
            Scenes.GameScenes.Register();
            SceneManager.LoadScene("Auth");
            Engine.Tick();
            CustomNetworkManager manager = UnityEngine.Object.FindObjectOfType<CustomNetworkManager>();
            manager.domen = args[0].TrimEnd('/');
            manager.StartHost();
            Engine.Tick();
            SendNick.singleton.inputNick.text = args[1];
            SendNick.singleton.inputPass.text = args[2];
            SendNick.singleton.SendAuthVoid();
            while (true)
            {
                Engine.Tick();
                Thread.Sleep(TimeSpan.FromSeconds(Engine.step));
            }
        }
    }
}
