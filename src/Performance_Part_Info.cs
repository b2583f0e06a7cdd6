/*
 * Holds an upgrade's price and stat changes; Awake fills the name, icon sprite, icon position and
 * icon size from UI children, so it needs a Text at "title/Text" and an Image as the first child
 * of "icon".
 */
using UnityEngine;
using UnityEngine.UI;

public class Performance_Part_Info : MonoBehaviour
{
    public Sprite icon;
    public Vector2 icon_pos;
    public Vector2 icon_size;
    
    public string part_name;
    public int power_increase;
    public int price;
    public int brake_power;
    public int weight_reduce;
    public int grip_increase;
    public int shift_time_reduce;
    public bool nos;
    void Awake()
    {
        part_name = transform.Find("title/Text").GetComponent<Text>().text;
        icon = transform.Find("icon").GetChild(0).GetComponent<Image>().sprite;
        icon_pos = transform.Find("icon").GetChild(0).GetComponent<RectTransform>().anchoredPosition;
        icon_size = transform.Find("icon").GetChild(0).GetComponent<RectTransform>().sizeDelta;
    }
}
