// Stand-in for the Photon network service (Photon.Pun, Photon.Realtime): one local room, not the real service.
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
    /// The connection. Connected to the one local room (only this player in it) while the env var
    /// GAME_ONLINE is "1" and Disconnect has not been called since the last ConnectUsingSettings.
    /// </summary>
    public static class PhotonNetwork
    {
        private static bool disconnected;

        public static readonly Player LocalPlayer = new Player(1, "");

        public static bool IsConnected => !disconnected && Environment.GetEnvironmentVariable("GAME_ONLINE") == "1";
        public static bool InRoom => IsConnected;

        /// <summary>Seconds of engine time (the room's clock).</summary>
        public static double Time => UnityEngine.Time.time;

        public static bool ConnectUsingSettings()
        {
            disconnected = false;
            return IsConnected;
        }

        public static void Disconnect() => disconnected = true;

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
            return (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
        }
    }

    /// <summary>
    /// The network identity of an object. It belongs to the local player unless TransferOwnership
    /// handed it to another actor (a remote player's copy). RPCs to All/MasterClient run the [PunRPC]
    /// method on every script of this object at once; Others or a given other Player reach nobody.
    /// Outside a room an RPC is not sent and runs nowhere.
    /// </summary>
    public class PhotonView : Behaviour
    {
        private int ownerActorNr;

        public bool IsMine => ownerActorNr == 0 || ownerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        public void TransferOwnership(int newOwnerActorNr) => ownerActorNr = newOwnerActorNr;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!CanSend(methodName))
            {
                return;
            }
            if (target == RpcTarget.Others || target == RpcTarget.OthersBuffered)
            {
                return;
            }
            Execute(methodName, parameters);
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

        private void Execute(string methodName, object[] parameters)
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

    /// <summary>Room callbacks; never raised, since no one else joins the local room.</summary>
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
