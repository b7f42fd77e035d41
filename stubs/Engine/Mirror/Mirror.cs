// Stand-in for Mirror networking in one process, like Mirror's host mode: server and local client share each object.
// A [Command] call simply runs the method; a call that gives no `NetworkConnectionToClient sender` is the local
// client's, and the weaver fills it with the local client's connection. An RPC reaches only the clients that Mirror
// sends it to, and here the local client is the only one with a screen: the weaver (stubs/Weaver) puts at the start of
// each [TargetRpc] a return unless its target is the local client's connection, and of each [ClientRpc] a return
// unless the local client observes the object (match interest management). Messages of the local client reach the
// server's handlers and back; what is sent to other (remote) connections is not delivered.
// [SyncVar] hooks are called by the frame loop when a field's value changed since it was last seen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public interface NetworkMessage { }

    public enum SceneOperation : byte { Normal, LoadAdditive }

    public struct SceneMessage : NetworkMessage
    {
        public string sceneName;
        public SceneOperation sceneOperation;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { public string hook; }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { public bool requiresAuthority = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }

    public class NetworkConnection
    {
        public int connectionId { get; protected set; }
        public NetworkIdentity identity { get; internal set; }

        public virtual void Send<T>(T message) where T : struct, NetworkMessage { }

        public virtual void Disconnect() { }
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int networkConnectionId) { connectionId = networkConnectionId; }

        /// <summary>To the local client's connection the message is delivered to the client's handlers.</summary>
        public override void Send<T>(T message)
        {
            if (this == NetworkServer.localConnection) NetworkClient.Deliver(message);
        }

        public override void Disconnect()
        {
            if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerDisconnect(this);
        }
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isLocalPlayer { get { return NetworkClient.localPlayer == this; } }
    }

    public class NetworkMatch : MonoBehaviour
    {
        public Guid matchId;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] Dictionary<FieldInfo, object> seen;

        public NetworkIdentity netIdentity { get { return GetComponent<NetworkIdentity>(); } }
        public uint netId { get { return netIdentity == null ? 0 : netIdentity.netId; } }
        public bool isServer { get { return netIdentity != null && netIdentity.isServer; } }
        /// <summary>
        /// Here this is true for any object while the client runs. In Mirror, isClient is false on
        /// an object that the client has not spawned.
        /// </summary>
        public bool isClient { get { return NetworkClient.active; } }
        public bool isLocalPlayer { get { return netIdentity != null && netIdentity.isLocalPlayer; } }

        /// <summary>Woven into each [TargetRpc]: Mirror sends it to the given connection, else to the object's owner.</summary>
        protected bool TargetRpcReachesLocalClient(NetworkConnection target)
        {
            NetworkConnection to = target ?? (netIdentity == null ? null : netIdentity.connectionToClient);
            return to != null && to == NetworkServer.localConnection;
        }

        /// <summary>Woven into each [ClientRpc]: Mirror sends it to the clients that observe the object.</summary>
        protected bool ClientRpcReachesLocalClient()
        {
            return NetworkClient.active && NetworkClient.Sees(gameObject);
        }

        static IEnumerable<FieldInfo> HookedFields(Type type)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.GetCustomAttribute<SyncVarAttribute>() is SyncVarAttribute a && !string.IsNullOrEmpty(a.hook));
        }

        /// <summary>Remembers the SyncVar values as the client has last seen them.</summary>
        internal void SeeSyncVars()
        {
            seen = HookedFields(GetType()).ToDictionary(f => f, f => f.GetValue(this));
        }

        /// <summary>Calls the hook of every SyncVar whose value changed since it was last seen, as a client does.</summary>
        internal static void CheckSyncVarHooks()
        {
            foreach (MonoBehaviour mb in Engine.behaviours.ToList())
            {
                if (!(mb is NetworkBehaviour nb) || nb.destroyed || nb.seen == null || nb.gameObject.isAsset) continue;
                foreach (FieldInfo f in nb.seen.Keys.ToList())
                {
                    object now = f.GetValue(nb);
                    object before = nb.seen[f];
                    if (Equals(now, before)) continue;
                    nb.seen[f] = now;
                    MethodInfo hook = nb.GetType().GetMethod(f.GetCustomAttribute<SyncVarAttribute>().hook,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    try
                    {
                        hook.Invoke(nb, new[] { before, now });
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                }
            }
        }
    }

    public static class NetworkServer
    {
        static readonly Dictionary<Type, Action<NetworkConnectionToClient, object>> handlers =
            new Dictionary<Type, Action<NetworkConnectionToClient, object>>();
        static uint nextNetId;

        public static bool active { get; internal set; }
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        public static NetworkConnectionToClient localConnection { get; internal set; }

        internal static void Reset()
        {
            handlers.Clear();
            spawned.Clear();
            nextNetId = 0;
            active = false;
            localConnection = null;
        }

        /// <summary>
        /// requireAuthentication is ignored in this stub, so every connection's messages reach the
        /// handler. Mirror instead disconnects an unauthenticated connection that sends such a
        /// message.
        /// </summary>
        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true)
            where T : struct, NetworkMessage
        {
            handlers[typeof(T)] = (conn, msg) => handler(conn, (T)msg);
        }

        internal static void Deliver(NetworkConnectionToClient conn, object message)
        {
            if (handlers.TryGetValue(message.GetType(), out var handler)) handler(conn, message);
            else Debug.LogWarning("Unknown message id: " + message.GetType().Name);
        }

        static NetworkIdentity Register(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("NetworkServer.Spawn: " + obj.name + " has no NetworkIdentity");
                return null;
            }
            identity.netId = ++nextNetId;
            spawned[identity.netId] = identity;
            return identity;
        }

        /// <summary>
        /// ownerConnection is ignored and nothing is sent to clients. Mirror would make that
        /// connection the owner (connectionToClient) and spawn the object on its observers.
        /// </summary>
        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            NetworkIdentity identity = Register(obj);
            if (identity != null) identity.isServer = true;
        }

        /// <summary>The player object stands for its client's copy, so its isServer is false.</summary>
        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity identity = Register(player);
            if (identity == null) return false;
            identity.connectionToClient = conn;
            conn.identity = identity;
            if (conn == localConnection) NetworkClient.localPlayer = identity;
            return true;
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null) return;
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null) Forget(identity);
            UnityEngine.Object.Destroy(obj);
        }

        internal static void Forget(NetworkIdentity identity)
        {
            if (spawned.TryGetValue(identity.netId, out NetworkIdentity known) && ReferenceEquals(known, identity))
            {
                spawned.Remove(identity.netId);
            }
        }

        public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            if (conn.identity != null) Destroy(conn.identity.gameObject);
            conn.identity = null;
        }
    }

    public static class NetworkClient
    {
        static readonly Dictionary<Type, Action<object>> handlers = new Dictionary<Type, Action<object>>();

        public static bool active { get; internal set; }
        public static NetworkIdentity localPlayer { get; internal set; }
        public static Dictionary<uint, NetworkIdentity> spawned { get { return NetworkServer.spawned; } }

        internal static void Reset()
        {
            handlers.Clear();
            active = false;
            localPlayer = null;
        }

        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            handlers[typeof(T)] = msg => handler((T)msg);
        }

        /// <summary>The local client's message reaches the server's handler with the local client's connection.</summary>
        public static void Send<T>(T message) where T : struct, NetworkMessage
        {
            NetworkServer.Deliver(NetworkServer.localConnection, message);
        }

        /// <summary>Match interest management: the local client has no copy of a networked object of another match.</summary>
        internal static bool Sees(GameObject go)
        {
            NetworkMatch match = go.GetComponentInParent<NetworkMatch>();
            NetworkMatch own = localPlayer == null ? null : localPlayer.GetComponent<NetworkMatch>();
            return match == null || own == null || match.matchId == own.matchId;
        }

        internal static void Deliver(object message)
        {
            if (message is SceneMessage scene && scene.sceneOperation == SceneOperation.LoadAdditive
                && !SceneManager.GetSceneByName(scene.sceneName).IsValid())
            {
                SceneManager.LoadScene(scene.sceneName, new LoadSceneParameters(LoadSceneMode.Additive));
            }
            if (handlers.TryGetValue(message.GetType(), out var handler)) handler(message);
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }
        public GameObject playerPrefab;

        /// <summary>
        /// This only sets singleton. Mirror's Awake also deals with a second manager and with
        /// DontDestroyOnLoad.
        /// </summary>
        public virtual void Awake() { singleton = this; }

        public virtual void OnStartServer() { }

        public virtual void OnStartClient() { }

        /// <summary>The base destroys the connection's player.</summary>
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
        }

        public void StartServer()
        {
            NetworkServer.active = true;
            OnStartServer();
        }

        public void StartClient()
        {
            NetworkClient.active = true;
            // In this stub, every StartClient creates the server's local connection with id 0. In
            // Mirror only StartHost does that, and StartClient connects to a remote server.
            NetworkServer.localConnection = new NetworkConnectionToClient(0);
            OnStartClient();
        }

        public void StartHost()
        {
            StartServer();
            StartClient();
        }
    }
}
