using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The mount of one wheel (FL, FR, RL or RR), parent of its "Collider" and its visible "Wheel",
/// whose children are the rims. Places the mount from the axle settings and shows the chosen rim.
/// </summary>
public class Wheel : MonoBehaviour
{
    public Vector3 default_pos;
    public bool wide_body;
    public float wide_offset = 0.05f;

    WheelCollider wheel_collider;
    Transform visible_wheel;

    void Awake()
    {
        default_pos = transform.localPosition;
        wheel_collider = transform.Find("Collider").GetComponent<WheelCollider>();
        visible_wheel = transform.Find("Wheel");
    }

    /// <summary>
    /// Shows rim number index and hides the others, as Car.SetPart does for parts.
    /// </summary>
    public void SetRim(int index)
    {
        for (int i = 0; i < visible_wheel.childCount; i++)
            visible_wheel.GetChild(i).gameObject.SetActive(i == index);
    }

    public void LoadColor(Vector3 clr)
    {
        foreach (MeshRenderer rim in visible_wheel.GetComponentsInChildren<MeshRenderer>(true))
            for (int i = 0; i < rim.materials.Length; i++)
                rim.materials[i].color = new Color(clr.x, clr.y, clr.z);
    }

    /// <summary>
    /// Reads this axle's values under the keys Car writes: car name + Front or Rear + the setting.
    /// </summary>
    public void LoadSavedAdjust()
    {
        string axle = transform.parent.name + (name.StartsWith("F") ? "Front" : "Rear");
        LoadAdjust(ObscuredPrefs.GetFloat(axle + "Radius"), ObscuredPrefs.GetFloat(axle + "Camber"), ObscuredPrefs.GetFloat(axle + "Height"), ObscuredPrefs.GetFloat(axle + "Spacer"));
    }

    /// <summary>
    /// The spacer (and the wide offset on a wide body) moves the mount outward, mirrored between
    /// left and right; the height moves it up; the radius sizes the collider and the visible wheel.
    /// </summary>
    public void LoadAdjust(float radius, float camber, float height, float spacer)
    {
        float side = name.EndsWith("L") ? -1 : 1;
        float outward = spacer + (wide_body ? wide_offset : 0);
        transform.localPosition = default_pos + new Vector3(side * outward, height, 0);
        wheel_collider.radius = radius;
        visible_wheel.localScale = Vector3.one * radius * 2;
        visible_wheel.localEulerAngles = new Vector3(visible_wheel.localEulerAngles.x, visible_wheel.localEulerAngles.y, side * camber);
    }
}
