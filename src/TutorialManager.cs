using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Shows the tutorial the first time only; the seen flag is saved.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    public GameObject tutorial;

    public void TryStartTutrorial()
    {
        if (ObscuredPrefs.GetBool("TutorialSeen", false))
            return;
        ObscuredPrefs.SetBool("TutorialSeen", true);
        tutorial.SetActive(true);
    }
}
