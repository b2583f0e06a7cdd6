/*
 * Cycles a button icon through the vinyl manager's logos from a random start, wrapping back to the
 * first.
 */
using UnityEngine;
using UnityEngine.UI;

public class Vinyls_Button : MonoBehaviour
{
    public Image icon;
    public Sprite[] sprites;
    public float timer;
    public int index;

    void Start()
    {
        sprites = FindObjectOfType<Menu>().vinyl_manager.logos;
        index = Random.Range(0, sprites.Length);
    }

    void FixedUpdate()
    {
        // The timer goes 0, 0.02, 0.04, 0.06, so the icon advances every fourth physics step; the
        // logos must not be empty, since sprites[index] needs an entry.
        if (timer < 0.05f)
        {
            timer += 0.02f;
        }
        else
        {
            if (index < sprites.Length - 1)
            {
                index++;
            }
            else
            {
                index = 0;
            }

            icon.sprite = sprites[index];
            timer = 0;
        }
    }
}
