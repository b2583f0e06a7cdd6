using System.Threading.Tasks;
using UnityEngine;

public class EnableTimer : MonoBehaviour
{
    [SerializeField] private int enableTimeInSeconds;
    [SerializeField] private GameObject objectToEnable;

    /// <summary>
    /// Hides the object each time this one is enabled and shows it after the delay; the await
    /// resumes even if this is disabled.
    /// </summary>
    private async void OnEnable()
    {
        objectToEnable.SetActive(false);
        await Task.Delay(enableTimeInSeconds * 1000);
        objectToEnable.SetActive(true);
    }
}
