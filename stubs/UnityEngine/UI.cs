// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): text meshes, canvas parts, UI graphics,
// immediate-mode GUI and gizmos. They hold their values and draw nothing.
using System;

namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text;
        public Color color = Color.white;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class CanvasRenderer : Component
    {
        float alpha = 1f;

        public void SetAlpha(float alpha)
        {
            this.alpha = alpha;
        }
    }

    // Immediate-mode GUI: nothing is shown, so no button is ever pressed.
    public static class GUI
    {
        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static void Label(Rect position, string text)
        {
        }
    }

    public class GUISkin : Object
    {
    }

    [Serializable]
    public class GUIStyle
    {
    }

    // Editor drawing: the drawing calls draw nothing; color and matrix keep what is set.
    public static class Gizmos
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        public string text;
    }
}
