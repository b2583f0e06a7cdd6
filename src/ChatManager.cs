/*
 * Runs a room-wide text chat over Photon: every message, including join and leave notices, goes as
 * an RPC to all players, and each receiver appends it to its own log. While the input field has
 * focus, the local Player car is made undrivable so typing does not steer it. The panel is active
 * only when in a room, and a button hides or shows the log objects.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(PhotonView))]
public class ChatManager : MonoBehaviour, IPunObservable
{
    public Text chatLog;
    public InputField inputField;
    public GameObject[] objectsToHide;
    public RectTransform hide_button;

    private Car car;
    private bool isVisible;

    private PhotonView photonView;

    void Awake()
    {
        photonView = GetComponent<PhotonView>();
        isVisible = true;
        if (PhotonNetwork.InRoom)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void Start()
    {
        chatLog.supportRichText = false;
        ClearInputField();
        chatLog.text = "";
        if (PhotonNetwork.InRoom)
        {
            photonView.RPC("RPCSendMessage", RpcTarget.All, ObscuredPrefs.GetString("PlayerName") + " has joined!");
        }
    }

    void FixedUpdate()
    {
        if (car)
        {
            if (inputField.isFocused)
            {
                car.Driveble = false;
            }
            else
            {
                car.Driveble = true;
            }
        }
        else
        {
            try
            {
                // This throws while no Player-tagged object exists; the empty catch lets the
                // lookup retry each physics step until one appears.
                car = GameObject.FindGameObjectWithTag("Player").GetComponent<Car>();
            }
            catch (Exception e)
            {
            }
        }

        // Holding Return calls Send every step, but Send clears the field, so only one message
        // goes out per entry.
        if (Input.GetKey(KeyCode.Return))
        {
            Send();
        }
    }

    public void Send()
    {
        if (IsInputFieldNotEmpty())
        {
            photonView.RPC("RPCSendMessage", RpcTarget.All,
                ObscuredPrefs.GetString("PlayerName") + ": " + inputField.text);
            ClearInputField();
        }
    }

    [PunRPC]
    void RPCSendMessage(string message)
    {
        SendMessageIntoChat(message);
    }

    private void SendMessageIntoChat(string message)
    {
        // Messages over 70 characters are dropped silently on each receiver.
        if (message.Length <= 70)
        {
            chatLog.text += message + "\n";
            string[] lines = chatLog.text.Split(new char[] { '\n' });
            if (lines.Length > 8)
            {
                chatLog.text = "";
                // The log always ends with a newline, so Split leaves an empty last entry. With 8
                // messages, lines has 9 entries and entries 1 to 7 are kept, which drops the
                // oldest and leaves at most 7 lines.
                for (int x = 1; x < lines.Length - 1; x++)
                {
                    chatLog.text += lines[x] + "\n";
                }
            }
        }
    }

    public void OnPlayerLeft()
    {
        if (PhotonNetwork.InRoom)
        {
            Debug.Log("Player Left The game");
            photonView.RPC("RPCSendMessage", RpcTarget.All,
                ObscuredPrefs.GetString("PlayerName") + " has left!");
        }
    }

    public void ShowHideChat()
    {
        isVisible = !isVisible;
        if (isVisible)
        {
            // The hide button is flipped 180 degrees while the chat is hidden.
            hide_button.localEulerAngles = new Vector3(0, 0, 0);
        }
        else
        {
            hide_button.localEulerAngles = new Vector3(0, 0, 180);
        }

        foreach (GameObject ob in objectsToHide)
        {
            ob.SetActive(isVisible);
        }
    }

    private bool IsInputFieldNotEmpty()
    {
        return inputField.text.Length > 0;
    }

    private void ClearInputField()
    {
        inputField.text = "";
    }

    /// <summary>
    /// Nothing is streamed here; chat travels only through RPCs.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }
}
