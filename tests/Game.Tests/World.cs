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
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// One per test. Engine, Input and Debug are static, so tests run one at a time and each World
    /// resets them.
    /// </summary>
    public sealed class World : IDisposable
    {
        public readonly WebApplication backend;
        public readonly CustomNetworkManager manager;
        /// <summary>
        /// The backend reads this date through a delegate, so a test can change it after the
        /// backend has started.
        /// </summary>
        public DateTime today = DateTime.Now;

        /// <summary>dataPath: the device's persistentDataPath (given again for a next start on the same device).</summary>
        public World(string dataPath = null)
        {
            Engine.Reset();
            Debug.echo = false;
            // A fresh folder for each World unless a path is given, so saved data never carries
            // over between tests.
            Application.persistentDataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            // Port 0 lets the system pick a free port. Address() then gives the real one.
            backend = BackendServer.Start("http://127.0.0.1:0", () => today);
            Scenes.GameScenes.Register();
            SceneManager.LoadScene("Auth");
            // One frame lets the Auth scene's objects start, so the manager can be found.
            Engine.Tick();
            manager = UnityEngine.Object.FindObjectOfType<CustomNetworkManager>();
            manager.domen = BackendServer.Address(backend);
            manager.StartHost();
            // Half a second for the host to start.
            Engine.Run(0.5f);
        }

        /// <summary>The player types nick and password into the sign-in panel and presses the button.</summary>
        public GameObject SignIn(string nick, string pass = "secret")
        {
            SendNick.singleton.inputNick.text = nick;
            SendNick.singleton.inputPass.text = pass;
            SendNick.singleton.SendAuthVoid();
            // One second for the sign-in round trip. Returns null when no local player came up.
            Engine.Run(1f);
            return NetworkClient.localPlayer == null ? null : NetworkClient.localPlayer.gameObject;
        }

        /// <summary>A second player signs in from another device (a remote connection).</summary>
        public GameObject SignInRemote(string nick, string pass = "secret")
        {
            // Ids rise with the connection count, so each remote player gets an id of its own.
            var conn = new NetworkConnectionToClient(manager.spisok_connectov.Count + 100);
            // Sends the manager's own version along with nick and pass.
            manager.IgrokOtpravilAuth(conn, new NickAndPass { nick = nick, pass = pass, version = manager.version });
            Engine.Run(1f);
            return conn.identity == null ? null : conn.identity.gameObject;
        }

        public static ManagerNaznacheniya Ui { get { return GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>(); } }

        /// <summary>
        /// Matches any line logged so far, including lines from earlier steps of the same test.
        /// </summary>
        public static bool Logged(string text) { return Debug.history.Any(line => line.Contains(text)); }

        /// <summary>No "Exception:" line was logged so far.</summary>
        public static void NoException() { Assert.DoesNotContain(Debug.history, l => l.Contains("Exception:")); }

        /// <summary>The player presses the button (no frame is run).</summary>
        public static void Press(GameObject button) { button.GetComponent<Button>().onClick.Invoke(); }
        public static void Press(Component button) { button.GetComponent<Button>().onClick.Invoke(); }

        /// <summary>A finger touches the screen over a world point and lifts without moving: one frame each.</summary>
        public static void Tap(Vector3 worldPoint)
        {
            // Begin and end touches share one position and carry no delta, so the game reads them
            // as a tap.
            Vector2 screen = Camera.main.WorldToScreenPoint(worldPoint);
            Input.touches.Add(new Touch { position = screen, phase = TouchPhase.Began });
            Engine.Tick();
            Input.touches.Add(new Touch { position = screen, phase = TouchPhase.Ended });
            Engine.Tick();
        }

        public static readonly string[] SkinTypes = { "jackets", "trousers", "hats", "eyes", "hairs" };

        /// <summary>A blank PNG placeholder: its IHDR gives width and height (as LoadImage reads them); or other bytes.</summary>
        public static byte[] Png(int width, int height, bool png = true)
        {
            // Stores the low 16 bits of each size big-endian. For example, width 300 puts 1 in
            // byte 18 and 44 in byte 19. Without png only these four bytes are set.
            var bytes = new byte[33];
            if (png) new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }.CopyTo(bytes, 0);
            bytes[18] = (byte)(width >> 8); bytes[19] = (byte)width; bytes[22] = (byte)(height >> 8); bytes[23] = (byte)height;
            return bytes;
        }

        /// <summary>The game server's skin picture c:\Skins\type\id.png (type "": c:\Skins\id.png) under the working folder, width×16.</summary>
        public static void SkinPicture(string type, int id, int width = 32, bool png = true)
        {
            // Type "" gives the Skins folder itself.
            Directory.CreateDirectory(Path.Combine(@"c:\Skins\", type));
            File.WriteAllBytes(Path.Combine(@"c:\Skins\", type, id + ".png"), Png(width, 16, png));
        }

        public void Dispose()
        {
            backend.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)backend).Dispose();
            Engine.Reset();
            // The Skins folder is shared by every test, so each World removes it.
            if (Directory.Exists(@"c:\Skins\")) Directory.Delete(@"c:\Skins\", true);
        }
    }
}
