/*
 * Stores a body part's shop stats and wide-body flags; Awake copies the GameObject's name into
 * name.
 */
using UnityEngine;

public class Part_Info : MonoBehaviour
{
    public new string name;
    public int price;
    public int power;
    public int armor;
    public bool wheel_affects;
    public bool front_wide_body;
    public bool rear_wide_body;
    public bool[] part_wide;

    void Awake ()
    {
        name = transform.name;
    }
}
