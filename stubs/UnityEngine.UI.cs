// Stand-in for the engine's UI layer (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events, Canvas): not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>An event with runtime listeners; a snapshot of the list is called, so listeners may edit it.</summary>
    [Serializable]
    public class UnityEvent
    {
        public List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (var call in listeners.ToArray())
            {
                call?.Invoke();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        public List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (var call in listeners.ToArray())
            {
                call?.Invoke(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Data of a pointer event (screen position and movement since the last event).</summary>
    public class PointerEventData
    {
        public Vector2 position;
        public Vector2 delta;
    }
}

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public float planeDistance = 100f;
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        public bool interactable = true;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }
    }

    /// <summary>
    /// Screen-point tests against a RectTransform. Without a camera (overlay canvases) screen space is
    /// the canvas' world space; with one, the screen point is mapped onto the rect's plane through the
    /// camera's projection of the rect's corners.
    /// </summary>
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)
                && rect.rect.Contains(local);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null)
            {
                return false;
            }
            if (cam == null)
            {
                // A ray straight into the screen, met with the rect's plane.
                Vector3 normal = rect.rotation * Vector3.forward;
                Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                float denom = normal.z;
                if (Mathf.Abs(denom) < 1e-6f)
                {
                    return false;
                }
                float t = Vector3.Dot(rect.position - origin, normal) / denom;
                Vector3 local = rect.InverseTransformPoint(origin + Vector3.forward * t);
                localPoint = new Vector2(local.x, local.y);
                return true;
            }
            return CameraScreenToLocal(rect, screenPoint, cam, out localPoint);
        }

        // The camera maps the rect's plane to the screen by a homography, found from the four corners
        // and inverted for the screen point.
        private static bool CameraScreenToLocal(RectTransform rect, Vector2 sp, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Rect r = rect.rect;
            var src = new[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMin), new Vector2(r.xMax, r.yMax), new Vector2(r.xMin, r.yMax) };
            var dst = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                Vector3 s = cam.WorldToScreenPoint(rect.TransformPoint(new Vector3(src[i].x, src[i].y, 0f)));
                if (s.z <= 0f)
                {
                    return false;
                }
                dst[i] = new Vector2(s.x, s.y);
            }
            // Solve the screen -> local homography h (8 unknowns, h33 = 1).
            var a = new double[8, 9];
            for (int i = 0; i < 4; i++)
            {
                double x = dst[i].x, y = dst[i].y, u = src[i].x, v = src[i].y;
                double[] r0 = { x, y, 1, 0, 0, 0, -u * x, -u * y, u };
                double[] r1 = { 0, 0, 0, x, y, 1, -v * x, -v * y, v };
                for (int c = 0; c < 9; c++)
                {
                    a[2 * i, c] = r0[c];
                    a[2 * i + 1, c] = r1[c];
                }
            }
            for (int col = 0; col < 8; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 8; row++)
                {
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
                    {
                        pivot = row;
                    }
                }
                if (Math.Abs(a[pivot, col]) < 1e-12)
                {
                    return false;
                }
                for (int c = 0; c < 9; c++)
                {
                    (a[col, c], a[pivot, c]) = (a[pivot, c], a[col, c]);
                }
                for (int row = 0; row < 8; row++)
                {
                    if (row == col)
                    {
                        continue;
                    }
                    double f = a[row, col] / a[col, col];
                    for (int c = col; c < 9; c++)
                    {
                        a[row, c] -= f * a[col, c];
                    }
                }
            }
            var h = new double[9];
            for (int i = 0; i < 8; i++)
            {
                h[i] = a[i, 8] / a[i, i];
            }
            h[8] = 1;
            double w = h[6] * sp.x + h[7] * sp.y + h[8];
            if (Math.Abs(w) < 1e-12)
            {
                return false;
            }
            localPoint = new Vector2((float)((h[0] * sp.x + h[1] * sp.y + h[2]) / w), (float)((h[3] * sp.x + h[4] * sp.y + h[5]) / w));
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        public bool supportRichText = true;

        /// <summary>Never null: null is stored as "".</summary>
        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>
        /// Host-side click, as a pointer click on the button: runs onClick only while the button is
        /// enabled, its object active in the hierarchy and it is interactable. Returns whether it ran.
        /// </summary>
        public bool Click()
        {
            if (!enabled || !gameObject.activeInHierarchy || !interactable)
            {
                return false;
            }
            onClick.Invoke();
            return true;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        public float minValue = 0f;
        public float maxValue = 1f;
        [SerializeField] private float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        /// <summary>Clamped to minValue..maxValue; onValueChanged runs only when the stored value changes.</summary>
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));
                if (v == m_Value)
                {
                    return;
                }
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    /// <summary>
    /// A scroll view. The normalized positions are kept as set (0 = left/bottom, 1 = right/top); when the
    /// content is larger than the viewport (or this rect) it is moved to match, its top-left corner
    /// anchored at the viewport's top-left.
    /// </summary>
    public class ScrollRect : Behaviour
    {
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        [SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public float horizontalNormalizedPosition
        {
            get => m_NormalizedPosition.x;
            set => normalizedPosition = new Vector2(value, m_NormalizedPosition.y);
        }

        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set
            {
                m_NormalizedPosition = value;
                if (content == null)
                {
                    return;
                }
                Rect view = (viewport != null ? viewport : GetComponent<RectTransform>()).rect;
                Vector2 pos = content.anchoredPosition;
                float hiddenX = content.rect.width - view.width;
                float hiddenY = content.rect.height - view.height;
                if (hiddenX > 0f)
                {
                    pos.x = -value.x * hiddenX;
                }
                if (hiddenY > 0f)
                {
                    pos.y = (1f - value.y) * hiddenY;
                }
                content.anchoredPosition = pos;
            }
        }
    }

    /// <summary>A text field. isFocused is set by ActivateInputField (a host giving it focus) and cleared by DeactivateInputField.</summary>
    public class InputField : Selectable
    {
        [SerializeField] private string m_Text = "";
        private bool focused;

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public bool isFocused => focused && enabled && gameObject.activeInHierarchy;

        public void ActivateInputField() => focused = true;
        public void DeactivateInputField() => focused = false;
    }

    /// <summary>Holds the fit settings; there is no layout pass in the stand-in.</summary>
    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public FitMode horizontalFit = FitMode.Unconstrained;
    }

    public class CanvasScaler : Behaviour
    {
        public float scaleFactor = 1f;
    }
}
