using System.Threading.Tasks;
using UnityEngine;

public class EnableTimer : MonoBehaviour
{
    [SerializeField] private int enableTimeInSeconds;
    [SerializeField] private GameObject objectToEnable;
    private int enables;

    /// <summary>
    /// Hides the object each time this one is enabled and shows it after the delay; the await
    /// resumes even if this is disabled, and only the latest enable's delay shows the object.
    /// </summary>
    private async void OnEnable()
    {
        int enable = ++enables;
        objectToEnable.SetActive(false);
        await Task.Delay(enableTimeInSeconds * 1000);
        if (enable == enables)
            objectToEnable.SetActive(true);
    }
}
