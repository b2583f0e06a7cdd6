/*
 * Shows a reward and its double, each followed by " C" (150 gives "150 C" and "300 C"), and shows
 * or hides the window.
 */
using UnityEngine;
using UnityEngine.UI;

public class RacingResultWindow : MonoBehaviour
{
    [SerializeField] private Text reward;
    [SerializeField] private Text doubleReward;
    [SerializeField] private Button okBtn;

    public void Initialize(int rewardValue)
    {
        reward.text = $"{rewardValue} C";
        doubleReward.text = $"{rewardValue * 2} C";
    }

    public void Toggle(bool toggle)
    {
        gameObject.SetActive(toggle);
    }
}
