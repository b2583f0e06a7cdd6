using UnityEngine;

/// <summary>
/// Turns colours into a serializable form so JsonUtility carries them inside car_data.
/// </summary>
public static class Data_Converter
{
    [System.Serializable]
    public class ColorData
    {
        public float r;
        public float g;
        public float b;
        public float a;
    }

    public static ColorData Encode(Color color)
    {
        ColorData data = new ColorData();
        data.r = color.r;
        data.g = color.g;
        data.b = color.b;
        data.a = color.a;
        return data;
    }

    public static Color Decode(ColorData data)
    {
        return new Color(data.r, data.g, data.b, data.a);
    }
}
