// Stand-in for Unity's immediate-mode GUI (UnityEngine): GUI, GUILayout, GUIStyle, Font; texts are recorded in Engine.GuiTexts;
// a button returns true once when the host clicks its text (Engine.GuiClick).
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
            if (text != Engine.GuiClick)
            {
                return false;
            }
            Engine.GuiClick = null;
            return true;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }
    }
}
