/*
 * Reports a car passing this checkpoint to the race, using the checkpoint's sibling index as its
 * number. Triggers count only cars under a Bot-tagged parent, while other cars report through
 * ActivateNextCheckPoint.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
    public Race race;

    void Start()
    {
    }

    public void ActivateNextCheckPoint(Car car)
    {
        race.NextCheckpoint(car, transform.GetSiblingIndex());
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.transform.parent)
        {
            if (other.transform.parent.CompareTag("Bot"))
            {
                Car other_car = other.transform.parent.GetComponent<Car>();
                race.NextCheckpoint(other_car, transform.GetSiblingIndex());
            }
        }
    }
}
