// Stand-in for the Photon network service (Photon.Pun, Photon.Realtime): one local room, not the real service.
// With GAME_SECOND_PLAYER=1 a second player joins it; the copies of this player's networked objects are what
// the stand-in shows of that player's screen (nothing in src/ changes for them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; }
        public string NickName { get; set; }

        public Player(int actorNumber, string nickName)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
        }
    }
}

namespace Photon.Pun
{
    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered,
        OthersBuffered,
        AllViaServer,
        AllBufferedViaServer
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    /// <summary>
    /// The connection. Connected to the one local room while the env var GAME_ONLINE is "1" and
    /// Disconnect has not been called since the last ConnectUsingSettings. With GAME_SECOND_PLAYER
    /// also "1", a second player (actor 2) joins a second after the start (or the last
    /// ConnectUsingSettings) and keeps a copy of each object made here with Instantiate; Disconnect
    /// ends his presence. A hidden handler, made with the first networked object and kept across
    /// scenes as the real one, ticks the room every frame.
    /// </summary>
    public static class PhotonNetwork
    {
        private static bool disconnected;
        private static double joinAt = 1, nextSend;
        private static Player second;
        private static PhotonHandler handler;
        private static readonly List<PhotonView> made = new List<PhotonView>();

        /// <summary>RPCs on their way to the second player's copies.</summary>
        internal static readonly List<(PhotonView to, string method, object[] parameters)> inbox = new List<(PhotonView, string, object[])>();

        public static readonly Player LocalPlayer = new Player(1, "");

        public static bool IsConnected => !disconnected && Environment.GetEnvironmentVariable("GAME_ONLINE") == "1";
        public static bool InRoom => IsConnected;

        /// <summary>Seconds of engine time (the room's clock).</summary>
        public static double Time => UnityEngine.Time.time;

        public static bool ConnectUsingSettings()
        {
            disconnected = false;
            joinAt = Time + 1;
            return IsConnected;
        }

        public static void Disconnect()
        {
            disconnected = true;
            Leave();
        }

        /// <summary>Clones the prefab registered in Resources under prefabName; null (with an error logged) outside a room or when missing.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects when in a room: " + prefabName);
                return null;
            }
            var prefab = Resources.Load(prefabName) as GameObject;
            if (prefab == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". It is not in Resources.");
                return null;
            }
            var go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
            PhotonView view = go.GetComponent<PhotonView>();
            view.prefab = prefab;
            made.Add(view);
            if (second != null)
            {
                MakeCopy(view);
            }
            if (handler == null)
            {
                handler = new GameObject("PhotonMono").AddComponent<PhotonHandler>();
                UnityEngine.Object.DontDestroyOnLoad(handler);
            }
            return go;
        }

        /// <summary>
        /// Each frame: the second player's join when due; then ten times a second the RPCs on their
        /// way to the copies arrive and each owned view's observed scripts stream to its copy.
        /// </summary>
        internal static void Tick()
        {
            made.RemoveAll(v => v == null);
            if (!InRoom || Environment.GetEnvironmentVariable("GAME_SECOND_PLAYER") != "1")
            {
                return;
            }
            if (second == null)
            {
                if (Time >= joinAt)
                {
                    // The copies come first, so what the callbacks send the new player has somewhere to run.
                    second = new Player(2, "");
                    made.ForEach(MakeCopy);
                    nextSend = Time;
                    foreach (var script in UnityEngine.Object.FindObjectsOfType<MonoBehaviourPunCallbacks>().Where(s => s.enabled && s.photonView?.IsMine != false))
                    {
                        script.OnPlayerEnteredRoom(second);
                    }
                }
                return;
            }
            if (Time < nextSend)
            {
                return;
            }
            nextSend = Time + 0.1;
            var arrived = inbox.ToArray();
            inbox.Clear();
            foreach (var (to, method, parameters) in arrived.Where(rpc => rpc.to != null))
            {
                to.Execute(method, parameters);
            }
            foreach (PhotonView view in made.Where(v => v.copy != null))
            {
                var theirs = view.copy.GetComponents<MonoBehaviour>().OfType<IPunObservable>();
                foreach (var (mine, copy) in view.GetComponents<MonoBehaviour>().OfType<IPunObservable>().Zip(theirs))
                {
                    var stream = new PhotonStream(true, null);
                    mine.OnPhotonSerializeView(stream, new PhotonMessageInfo(LocalPlayer, Time, view));
                    copy.OnPhotonSerializeView(new PhotonStream(false, stream.ToArray()), new PhotonMessageInfo(LocalPlayer, Time, view.copy));
                }
            }
        }

        /// <summary>The second player leaves: his copies go, with the RPCs on their way to them.</summary>
        internal static void Leave()
        {
            second = null;
            inbox.Clear();
            foreach (PhotonView view in made.Where(v => v != null && v.copy != null))
            {
                UnityEngine.Object.Destroy(view.copy.gameObject);
            }
        }

        /// <summary>The second player's copy of a networked object: a clone of the same prefab, not mine.</summary>
        private static void MakeCopy(PhotonView view)
        {
            var go = (GameObject)UnityEngine.Object.Instantiate(view.prefab, view.transform.position, view.transform.rotation);
            view.copy = go.GetComponent<PhotonView>();
            view.copy.TransferOwnership(second.ActorNumber);
        }
    }

    /// <summary>The service's hidden handler: ticks the room; destroyed (by an engine reset), the second player leaves.</summary>
    internal class PhotonHandler : MonoBehaviour
    {
        private void Update() => PhotonNetwork.Tick();

        private void OnDestroy() => PhotonNetwork.Leave();
    }

    /// <summary>
    /// The network identity of an object. It belongs to the local player unless TransferOwnership
    /// handed it to another actor (a remote player's copy). RPCs to All/MasterClient run the [PunRPC]
    /// method on every script of this object at once; RPCs to All, Others or the second player run
    /// on the second player's copy (if any) at the room's next tick. Outside a room an RPC is not
    /// sent and runs nowhere.
    /// </summary>
    public class PhotonView : Behaviour
    {
        private int ownerActorNr;

        /// <summary>The prefab PhotonNetwork.Instantiate cloned, and the second player's copy of this object.</summary>
        internal GameObject prefab;
        internal PhotonView copy;

        public bool IsMine => ownerActorNr == 0 || ownerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        public void TransferOwnership(int newOwnerActorNr) => ownerActorNr = newOwnerActorNr;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!CanSend(methodName))
            {
                return;
            }
            if (target != RpcTarget.Others && target != RpcTarget.OthersBuffered)
            {
                Execute(methodName, parameters);
            }
            if (target != RpcTarget.MasterClient)
            {
                ToCopy(methodName, parameters);
            }
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (!CanSend(methodName))
            {
                return;
            }
            if (targetPlayer != null && targetPlayer.ActorNumber == PhotonNetwork.LocalPlayer.ActorNumber)
            {
                Execute(methodName, parameters);
            }
            else if (targetPlayer != null)
            {
                ToCopy(methodName, parameters);
            }
        }

        /// <summary>The second player's copy runs it at the room's next tick, as a message arrives later.</summary>
        private void ToCopy(string methodName, object[] parameters)
        {
            if (copy != null)
            {
                PhotonNetwork.inbox.Add((copy, methodName, parameters));
            }
        }

        private static bool CanSend(string methodName)
        {
            if (PhotonNetwork.InRoom)
            {
                return true;
            }
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is not executed.");
            return false;
        }

        internal void Execute(string methodName, object[] parameters)
        {
            parameters = parameters ?? new object[0];
            var info = new PhotonMessageInfo(PhotonNetwork.LocalPlayer, PhotonNetwork.Time, this);
            bool found = false;
            foreach (var script in GetComponents<MonoBehaviour>())
            {
                for (Type t = script.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    var method = t.GetMethods(flags).FirstOrDefault(m => m.Name == methodName
                        && m.GetCustomAttribute<PunRPC>() != null && Fits(m.GetParameters(), parameters));
                    if (method == null)
                    {
                        continue;
                    }
                    var ps = method.GetParameters();
                    var args = ps.Length == parameters.Length ? parameters : parameters.Concat(new object[] { info }).ToArray();
                    try
                    {
                        method.Invoke(script, args);
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                Debug.LogError("RPC method '" + methodName + "' not found on object " + gameObject.name + ".");
            }
        }

        // The arguments match the parameters, optionally followed by a PhotonMessageInfo parameter.
        private static bool Fits(ParameterInfo[] ps, object[] args)
        {
            int n = ps.Length;
            if (n == args.Length + 1 && ps[n - 1].ParameterType == typeof(PhotonMessageInfo))
            {
                n--;
            }
            if (n != args.Length)
            {
                return false;
            }
            for (int i = 0; i < n; i++)
            {
                var pt = ps[i].ParameterType;
                if (args[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(args[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// The values an observed script writes (SendNext) or reads (ReceiveNext), in order. Hosts make a
    /// writing stream, let a script write, then pass ToArray() to a reading stream.
    /// </summary>
    public class PhotonStream
    {
        private readonly List<object> data;
        private int readIndex;

        public bool IsWriting { get; }
        public int Count => data.Count;

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            data = incomingData == null ? new List<object>() : new List<object>(incomingData);
        }

        public void SendNext(object obj)
        {
            if (!IsWriting)
            {
                throw new InvalidOperationException("Cannot SendNext on a reading stream.");
            }
            data.Add(obj);
        }

        public object ReceiveNext()
        {
            if (IsWriting)
            {
                throw new InvalidOperationException("Cannot ReceiveNext on a writing stream.");
            }
            return data[readIndex++];
        }

        public object[] ToArray() => data.ToArray();
    }

    public struct PhotonMessageInfo
    {
        public Player Sender { get; }
        public double timestamp { get; }
        public PhotonView photonView { get; }

        public PhotonMessageInfo(Player sender, double timestamp, PhotonView view)
        {
            Sender = sender;
            this.timestamp = timestamp;
            photonView = view;
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    /// <summary>Room callbacks; OnPlayerEnteredRoom is raised when the second player joins, OnPlayerLeftRoom never.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnPlayerEnteredRoom(Player newPlayer)
        {
        }

        public virtual void OnPlayerLeftRoom(Player otherPlayer)
        {
        }
    }
}
