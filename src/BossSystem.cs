/*
 * Counts races won in encrypted player prefs and treats the race after maxAvaibleRaces wins as the
 * boss race. Winning that race resets the count and notifies the gameplay UI.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class BossSystem : MonoBehaviour
{
    [SerializeField] private Gameplay_UI gameplayUi;
    [SerializeField] private int maxAvaibleRaces = 5;

    const string WINNED_RACES_QTY_PPK = "AVAILABLE_RACES_QTY";

    public int AvaibleRaces => maxAvaibleRaces - WinnedRaces;
    public bool CurrentRaceIsBossRace => WinnedRaces >= maxAvaibleRaces;

    int WinnedRaces
    {
        get
        {
            return ObscuredPrefs.GetInt(WINNED_RACES_QTY_PPK, 0);
        }
        set
        {
            ObscuredPrefs.SetInt(WINNED_RACES_QTY_PPK, value);
        }
    }

    public void PlayerWonTheRace()
    {
        WinnedRaces++;
        // With the default of 5, the fifth win makes the next race a boss race. Winning it brings
        // the count to 6, which resets it to 0.
        if (WinnedRaces > maxAvaibleRaces)
        {
            WinnedRaces = 0;
            gameplayUi.BossPassed();
        }
    }
}
