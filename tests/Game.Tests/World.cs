// The one helper the tests share: starts the backend stand-in on a free loopback port, loads the Auth scene from
// stubs/Scenes, points the game at the backend and starts the host as Unity would; signs players in as they do.
using System;
using System.IO;
using System.Linq;
using Backend;
using Microsoft.AspNetCore.Builder;
using Mirror;
using NetManager;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class World : IDisposable
    {
        public readonly WebApplication backend;
        public readonly CustomNetworkManager manager;
        public DateTime today = DateTime.Now;

        /// <summary>dataPath: the device's persistentDataPath (given again for a next start on the same device).</summary>
        public World(string dataPath = null)
        {
            Engine.Reset();
            Debug.echo = false;
            Application.persistentDataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            backend = BackendServer.Start("http://127.0.0.1:0", () => today);
            Scenes.GameScenes.Register();
            SceneManager.LoadScene("Auth");
            Engine.Tick();
            manager = UnityEngine.Object.FindObjectOfType<CustomNetworkManager>();
            manager.domen = BackendServer.Address(backend);
            manager.StartHost();
            Engine.Run(0.5f);
        }

        /// <summary>The player types nick and password into the sign-in panel and presses the button.</summary>
        public GameObject SignIn(string nick, string pass = "secret")
        {
            SendNick.singleton.inputNick.text = nick;
            SendNick.singleton.inputPass.text = pass;
            SendNick.singleton.SendAuthVoid();
            Engine.Run(1f);
            return NetworkClient.localPlayer == null ? null : NetworkClient.localPlayer.gameObject;
        }

        /// <summary>A second player signs in from another device (a remote connection).</summary>
        public GameObject SignInRemote(string nick, string pass = "secret")
        {
            var conn = new NetworkConnectionToClient(manager.spisok_connectov.Count + 100);
            manager.IgrokOtpravilAuth(conn, new NickAndPass { nick = nick, pass = pass, version = manager.version });
            Engine.Run(1f);
            return conn.identity == null ? null : conn.identity.gameObject;
        }

        public static ManagerNaznacheniya Ui { get { return GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>(); } }

        public static bool Logged(string text) { return Debug.history.Any(line => line.Contains(text)); }

        public void Dispose()
        {
            backend.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)backend).Dispose();
            Engine.Reset();
        }
    }
}
