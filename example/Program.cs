// The start: does Unity's part (the Auth scene, the frame loop) and runs the game server with one player
// signed in through the sign-in panel, printing the game's log until stopped.
// dotnet run --project example -- http://127.0.0.1:PORT NICK PASSWORD
using System;
using System.Threading;
using NetManager;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: dotnet run --project example -- <backend address> <nick> <password>");
                return;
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
