using Steamworks;
using UnityEngine;

public class SteamGlobalManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Does nothing without a running Steam client, so PlayerName keeps its saved value.
        if (SteamManager.Initialized)
        {
            string name = SteamFriends.GetPersonaName();
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("PlayerName", name);
            if (FindObjectOfType<Launch_Loading>())
            {
                FindObjectOfType<Launch_Loading>().ShowProgressText("WELCOME " + name);
            }
            Debug.Log(name);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
