// Stand-in for Unity's immediate-mode GUI (UnityEngine): GUI, GUILayout, GUIStyle, Font; texts are recorded in Engine.GuiTexts.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperCenter
    }

    public class Font : Object
    {
    }

    public class GUIStyle
    {
        public Font font;
        public TextAnchor alignment;
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static int depth;

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options)
        {
            Engine.GuiTexts.Add(text);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            Engine.GuiTexts.Add(text);
            return false;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }
    }
}
