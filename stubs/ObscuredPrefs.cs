// Stand-in for the Anti-Cheat Toolkit's prefs protector (CodeStage.AntiCheat.ObscuredTypes): stores plainly in PlayerPrefs, not the real toolkit.
using System;
using System.Globalization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Typed prefs over PlayerPrefs, same keys. Int, float and string use PlayerPrefs' own kinds; bool is
    /// an int 1/0; long and composites are strings (numbers separated by '|', invariant culture);
    /// byte arrays are Base64 strings.
    /// </summary>
    public static class ObscuredPrefs
    {
        public static bool HasKey(string key) => PlayerPrefs.HasKey(key);
        public static void DeleteKey(string key) => PlayerPrefs.DeleteKey(key);

        public static int GetInt(string key, int defaultValue = 0) => PlayerPrefs.GetInt(key, defaultValue);
        public static void SetInt(string key, int value) => PlayerPrefs.SetInt(key, value);

        public static float GetFloat(string key, float defaultValue = 0f) => PlayerPrefs.GetFloat(key, defaultValue);
        public static void SetFloat(string key, float value) => PlayerPrefs.SetFloat(key, value);

        public static string GetString(string key, string defaultValue = "") => PlayerPrefs.GetString(key, defaultValue);
        public static void SetString(string key, string value) => PlayerPrefs.SetString(key, value);

        public static bool GetBool(string key, bool defaultValue = false) => PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
        public static void SetBool(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);

        public static long GetLong(string key, long defaultValue = 0)
        {
            return PlayerPrefs.HasKey(key) && long.TryParse(PlayerPrefs.GetString(key, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value)
                ? value
                : defaultValue;
        }

        public static void SetLong(string key, long value) => PlayerPrefs.SetString(key, value.ToString(CultureInfo.InvariantCulture));

        /// <summary>A missing key gives an array of defaultLength bytes, each defaultValue.</summary>
        public static byte[] GetByteArray(string key, byte defaultValue = 0, int defaultLength = 0)
        {
            if (PlayerPrefs.HasKey(key))
            {
                try
                {
                    return Convert.FromBase64String(PlayerPrefs.GetString(key, ""));
                }
                catch (FormatException)
                {
                }
            }
            var result = new byte[defaultLength];
            Array.Fill(result, defaultValue);
            return result;
        }

        public static void SetByteArray(string key, byte[] value) => PlayerPrefs.SetString(key, Convert.ToBase64String(value ?? new byte[0]));

        /// <summary>
        /// There is no SetVector2 in this stub, so a Vector2 is read only from a string of two
        /// '|'-separated numbers stored some other way, unlike the toolkit, which has SetVector2 to
        /// store one.
        /// </summary>
        public static Vector2 GetVector2(string key) => GetVector2(key, Vector2.zero);

        public static Vector2 GetVector2(string key, Vector2 defaultValue)
        {
            var p = Read(key, 2);
            return p == null ? defaultValue : new Vector2((float)p[0], (float)p[1]);
        }


        public static Vector3 GetVector3(string key) => GetVector3(key, Vector3.zero);

        public static Vector3 GetVector3(string key, Vector3 defaultValue)
        {
            var p = Read(key, 3);
            return p == null ? defaultValue : new Vector3((float)p[0], (float)p[1], (float)p[2]);
        }

        public static void SetVector3(string key, Vector3 value) => Write(key, value.x, value.y, value.z);

        public static Quaternion GetQuaternion(string key) => GetQuaternion(key, Quaternion.identity);

        public static Quaternion GetQuaternion(string key, Quaternion defaultValue)
        {
            var p = Read(key, 4);
            return p == null ? defaultValue : new Quaternion((float)p[0], (float)p[1], (float)p[2], (float)p[3]);
        }

        public static void SetQuaternion(string key, Quaternion value) => Write(key, value.x, value.y, value.z, value.w);

        /// <summary>A missing key gives transparent black.</summary>
        public static Color GetColor(string key) => GetColor(key, new Color(0f, 0f, 0f, 0f));

        public static Color GetColor(string key, Color defaultValue)
        {
            var p = Read(key, 4);
            return p == null ? defaultValue : new Color((float)p[0], (float)p[1], (float)p[2], (float)p[3]);
        }

        public static void SetColor(string key, Color value) => Write(key, value.r, value.g, value.b, value.a);

        private static void Write(string key, params float[] values)
        {
            var parts = Array.ConvertAll(values, v => v.ToString("R", CultureInfo.InvariantCulture));
            PlayerPrefs.SetString(key, string.Join("|", parts));
        }

        // The stored numbers, or null when the key is missing or does not hold that many numbers.
        private static double[] Read(string key, int count)
        {
            if (!PlayerPrefs.HasKey(key))
            {
                return null;
            }
            var parts = PlayerPrefs.GetString(key, "").Split('|');
            if (parts.Length != count)
            {
                return null;
            }
            var result = new double[count];
            for (int i = 0; i < count; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out result[i]))
                {
                    return null;
                }
            }
            return result;
        }
    }
}
