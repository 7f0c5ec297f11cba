// The host: plays the Unity player's part (options, scenes and prefabs, frame steps, the command loop, the screen).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Main reads the options, registers the prefabs and scenes, loads the first scene and runs the
    /// command script; Run, Wait and Press advance the game only through Engine.Step, and
    /// PrintScreen reports what the scene shows.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Invariant culture makes float.Parse and PrintScreen's number formats read and write
            // '.' as the decimal point whatever the machine's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string scene = null;
            string file = null;
            // Each option takes the next argument, so an option given last makes args[++i] throw;
            // any other argument is the script file, a later one replacing an earlier.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--prefs": Engine.PrefsFolder = args[++i]; break;
                    case "--seed": Engine.Seed(int.Parse(args[++i])); break;
                    case "--scene": scene = args[++i]; break;
                    default: file = args[i]; break;
                }
            }
            // Registration comes before LoadLevel, so the scene builders and the resources they
            // load exist when the first scene is made.
            Prefabs.Register();
            Menu.Register();
            Level.Register();
            Samples.Register();
            Engine.LoadLevel(scene);
            // With no file argument the commands come from standard input.
            Run(file != null ? new StreamReader(file) : Console.In);
            return 0;
        }

        /// <summary>
        /// Commands run one per line until the input ends or quit; text after # is dropped, blank
        /// lines are skipped, and the words after the command are rejoined with single spaces, e.g.
        /// "click  Menu/Play  # go" calls Press("Menu/Play", ...).
        /// </summary>
        public static void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                int comment = line.IndexOf('#');
                string[] words = (comment >= 0 ? line.Substring(0, comment) : line).Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                string rest = string.Join(" ", words.Skip(1));
                switch (words[0])
                {
                    case "wait": Wait(float.Parse(rest)); break;
                    case "click": Press(rest, true, true, true); break;
                    case "press": Press(rest, true, false, false); break;
                    case "release": Press(rest, false, true, false); break;
                    // touch needs two numbers; with fewer words, words[2] throws.
                    case "touch": Engine.SetTouch(new Vector2(float.Parse(words[1]), float.Parse(words[2]))); break;
                    case "untouch": Engine.SetTouch(null); break;
                    case "screen": PrintScreen(); break;
                    case "quit": return;
                    default: Console.WriteLine("unknown command: " + line.Trim()); break;
                }
            }
        }

        private static void Wait(float seconds)
        {
            // Seconds become steps at 30 a second, rounded: wait 0.5 runs 15 steps, while wait
            // 0.01 and any negative wait run none.
            for (int i = Mathf.RoundToInt(seconds * 30f); i > 0; i--)
            {
                Engine.Step();
            }
        }

        // NGUI's UICamera: OnPress(true) on touch down, OnPress(false) and OnClick on lift, sent to the collider's object; else a GUILayout button's text.
        private static void Press(string name, bool down, bool up, bool click)
        {
            // Takes the first active object, in SceneObjects order, whose name path ends with the
            // given path and whose collider is enabled.
            GameObject button = Engine.SceneObjects().FirstOrDefault(go => go.activeInHierarchy && Named(go.transform, name) && go.collider != null && go.collider.enabled);
            // Only click falls back to an OnGUI button found by its text; press and release report
            // a missing button instead.
            if (button == null && click && Engine.GuiTexts.Contains(name))
            {
                Engine.GuiClick = name; // an OnGUI button: pressed on the next OnGUI
                Engine.Step();
                return;
            }
            if (button == null)
            {
                Console.WriteLine("no such button: " + name);
                return;
            }
            // click sends down, up and OnClick; press sends only down; release sends up without a
            // click; one step follows each, as it does for the OnGUI click.
            if (down)
            {
                button.SendMessage("OnPress", true);
            }
            if (up)
            {
                button.SendMessage("OnPress", false);
            }
            if (click)
            {
                button.SendMessage("OnClick");
            }
            Engine.Step();
        }

        /// <summary>
        /// Matches the path from its end upward through the parents: "Panel/Play" matches a node
        /// Play whose parent is Panel, whatever lies above; a path longer than the hierarchy fails
        /// on a null parent.
        /// </summary>
        private static bool Named(Transform node, string path)
        {
            string[] parts = path.Split('/');
            for (int i = parts.Length - 1; i >= 0; i--, node = node.parent)
            {
                if (node == null || node.name != parts[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static void PrintScreen()
        {
            Console.WriteLine("scene: " + Application.loadedLevelName);
            // Output comes in three groups: per active object (labels, partial fills, shown
            // pictures and parts), then the OnGUI texts, then the positions of root objects that
            // draw anything.
            List<GameObject> live = Engine.SceneObjects().Where(go => go.activeInHierarchy).ToList();
            foreach (GameObject go in live)
            {
                UILabel label = go.GetComponent<UILabel>();
                if (label != null && label.enabled && Shown(label.text).Length > 0)
                {
                    Console.WriteLine("label " + go.name + ": " + Shown(label.text));
                }
                UISprite sprite = go.GetComponent<UISprite>();
                // Only fills below 1 are printed, e.g. 0.456 as 0.46.
                if (sprite != null && sprite.enabled && sprite.fillAmount < 1f)
                {
                    Console.WriteLine("fill " + go.name + ": " + sprite.fillAmount.ToString("0.##"));
                }
                // A picture (a sprite's or texture's art: a lock, a toggle, a mark) and each drawn part of an object.
                UITexture texture = go.GetComponent<UITexture>();
                // An enabled sprite's name wins over a texture's art; an object with neither, or
                // with a texture lacking art, gets an empty picture.
                string picture = sprite != null && sprite.enabled ? sprite.spriteName : texture != null && texture.enabled && texture.mainTexture != null ? texture.mainTexture.name : string.Empty;
                Renderer part = go.GetComponent<Renderer>();
                // Roots are left out here because they are reported by position below; the picture
                // is printed only when it differs from the object's name.
                if (go.transform.parent != null && (picture.Length > 0 || part != null && part.enabled))
                {
                    Console.WriteLine("shown " + go.transform.parent.name + "/" + go.name + (picture.Length > 0 && picture != go.name ? ": " + picture : string.Empty));
                }
            }
            foreach (string text in Engine.GuiTexts)
            {
                Console.WriteLine("gui: " + Shown(text));
            }
            // A root counts when any renderer under it, its own included, is enabled; the rotation
            // is printed only when it is not exactly zero.
            foreach (GameObject go in live.Where(go => go.transform.parent == null))
            {
                if (go.GetComponentsInChildren<Renderer>().Any(r => r.enabled))
                {
                    Vector3 p = go.transform.position;
                    Vector3 r = go.transform.eulerAngles;
                    string turned = r == Vector3.zero ? string.Empty : string.Format(" turned ({0:0.0}, {1:0.0}, {2:0.0})", r.x, r.y, r.z);
                    Console.WriteLine(string.Format("object {0} at ({1:0.0}, {2:0.0}, {3:0.0}){4}", go.name, p.x, p.y, p.z, turned));
                }
            }
        }

        // NGUI draws [RRGGBB] / [-] as colours, not text; a line per label.
        private static string Shown(string text)
        {
            // e.g. "[FF0000]Gold[-]\n12" becomes "Gold\n12", with the newline written as a
            // backslash and n so each label stays on one output line; a null text counts as empty.
            return Regex.Replace(text ?? string.Empty, @"\[([0-9A-Fa-f]{6}|-)\]", string.Empty).Replace("\n", "\\n").Trim();
        }
    }
}
