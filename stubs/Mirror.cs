// Stand-in for Mirror in host mode (not Mirror's code): one process is server and local client at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    // Markers only: in host mode a command or an RPC runs in place.
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public bool ignoreAuthority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerCallbackAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientCallbackAttribute : Attribute
    {
    }

    public class NetworkConnection
    {
        public int connectionId { get; }
        public NetworkIdentity identity { get; set; }

        public NetworkConnection(int connectionId)
        {
            this.connectionId = connectionId;
        }

        public override string ToString()
        {
            return "connection(" + connectionId + ")";
        }
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int connectionId) : base(connectionId)
        {
        }
    }

    // State is kept in properties (private backing fields), so Instantiate does not copy it into clones.
    public class NetworkIdentity : MonoBehaviour
    {
        public NetworkConnectionToClient connectionToClient { get; internal set; }
        public bool hasAuthority { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public bool spawned { get; internal set; }

        /// <summary>
        /// Only connection 0, the host's local client, gets hasAuthority, and OnStartAuthority runs
        /// only when a spawned object goes from no authority to authority. There is no check that
        /// another connection already owns the object, a case Mirror rejects.
        /// </summary>
        public void AssignClientAuthority(NetworkConnection conn)
        {
            connectionToClient = (NetworkConnectionToClient)conn;
            bool had = hasAuthority;
            hasAuthority = conn != null && conn.connectionId == 0;
            if (spawned && hasAuthority && !had)
            {
                foreach (NetworkBehaviour behaviour in Behaviours())
                {
                    behaviour.OnStartAuthority();
                }
            }
        }

        public void RemoveClientAuthority()
        {
            connectionToClient = null;
            hasAuthority = false;
        }

        // The NetworkBehaviours of this object and its children.
        internal List<NetworkBehaviour> Behaviours()
        {
            List<NetworkBehaviour> list = new List<NetworkBehaviour>();
            Collect(transform, list);
            return list;
        }

        private static void Collect(Transform t, List<NetworkBehaviour> list)
        {
            list.AddRange(t.GetComponents<NetworkBehaviour>());
            for (int i = 0; i < t.childCount; i++)
            {
                Collect(t.GetChild(i), list);
            }
        }
    }

    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool isClientOnly => isClient && !isServer;
        public bool isLocalPlayer => netIdentity.isLocalPlayer;
        public bool hasAuthority => netIdentity.hasAuthority;

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStartAuthority()
        {
        }

    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        public static Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();

        public static void Spawn(GameObject obj)
        {
            Spawn(obj, null);
        }

        /// <summary>
        /// Mirror logs an error and spawns nothing if the object has no NetworkIdentity or the
        /// server is not active. This stub adds the identity instead and never checks
        /// NetworkServer.active. A second call on an object that is already spawned returns early.
        /// </summary>
        public static void Spawn(GameObject obj, NetworkConnection ownerConnection)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                identity = obj.AddComponent<NetworkIdentity>();
            }
            if (identity.spawned)
            {
                return;
            }
            identity.spawned = true;
            List<NetworkBehaviour> behaviours = identity.Behaviours();
            foreach (NetworkBehaviour behaviour in behaviours)
            {
                behaviour.OnStartClient();
            }
            if (ownerConnection != null)
            {
                identity.AssignClientAuthority(ownerConnection);
            }
        }

        public static void UnSpawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null)
            {
                identity.spawned = false;
            }
        }

        public static void AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                identity = player.AddComponent<NetworkIdentity>();
            }
            conn.identity = identity;
            identity.connectionToClient = (NetworkConnectionToClient)conn;
            identity.isLocalPlayer = conn.connectionId == 0;
            Spawn(player, conn);
        }

        // Host mode: server and local client stop together.
        public static void Shutdown()
        {
            active = false;
            connections.Clear();
            NetworkClient.Shutdown();
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }

        public static void Shutdown()
        {
            active = false;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public GameObject playerPrefab;

        public int numPlayers
        {
            get
            {
                int count = 0;
                foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
                {
                    if (conn.identity != null)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public virtual void Start()
        {
        }

        /// <summary>
        /// The body is empty, so StartHost makes no player unless a subclass overrides this.
        /// Mirror's default instantiates playerPrefab and calls AddPlayerForConnection.
        /// </summary>
        public virtual void OnServerAddPlayer(NetworkConnection conn)
        {
        }

        public void StartHost()
        {
            NetworkServer.active = true;
            NetworkClient.active = true;
            NetworkConnectionToClient local = new NetworkConnectionToClient(0);
            NetworkServer.connections[0] = local;
            OnServerAddPlayer(local);
        }
    }

    public class NetworkManagerHUD : MonoBehaviour
    {
        // The HUD's Host button.
        public void Host()
        {
            GetComponent<NetworkManager>().StartHost();
        }
    }

    public class NetworkTransform : NetworkBehaviour
    {
    }
}
