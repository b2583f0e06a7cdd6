// The host's part: starts a scene, runs the frame loop, takes typed commands and prints the screen.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The console host: each input line becomes one command that sets input or advances the engine
    /// loop, and its printed result goes to standard output.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            EngineLoop.RealTimePacing = true;
            // The scene to start is the first argument, or "launch" if none is given.
            Start(args.Length > 0 ? args[0] : "launch");
            string line;
            // Reads until end of input.
            while ((line = Console.ReadLine()) != null)
            {
                string output;
                try
                {
                    output = Execute(line);
                }
                catch (Exception e)
                {
                    // A failed command prints one error line and the loop carries on. Missing
                    // words show up here as index errors.
                    output = "error: " + e.Message + "\n";
                }
                // Commands that print nothing write nothing.
                if (output.Length > 0)
                    Console.Write(output);
            }
        }

        /// <summary>Registers the scenes and loads the one named.</summary>
        public static void Start(string scene)
        {
            // Register can be called again, because Prefabs guards its own rebuild.
            Scenes.Register();
            EngineLoop.LoadScene(scene);
        }

        /// <summary>Carries out one typed command; returns what it prints.</summary>
        public static string Execute(string line)
        {
            // With a limit of 3 parts, the third word keeps the rest of the line; "type Name hello
            // world" gives words[2] = "hello world".
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "";
            // rest is the whole line after the command word, so names passed to click and axis may
            // contain spaces.
            string rest = line.Trim().Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "wait":
                    EngineLoop.Run(Number(words[1]));
                    break;
                case "press":
                    // The frame after the key change lets the game read the key.
                    Input.SetKey(Key(words[1]), true);
                    EngineLoop.Frame();
                    break;
                case "release":
                    Input.SetKey(Key(words[1]), false);
                    EngineLoop.Frame();
                    break;
                case "mouse":
                    Input.SetMousePosition(new Vector3(Number(words[1]), Number(words[2]), 0));
                    break;
                case "axis":
                    // The last word is the value and everything before it is the axis name; "axis
                    // Mouse X 0.5" sets "Mouse X" to 0.5. Without a space, Substring(0,-1) throws,
                    // and Main reports that as an error.
                    Input.SetAxis(rest.Substring(0, rest.LastIndexOf(' ')), Number(rest.Substring(rest.LastIndexOf(' ') + 1)));
                    break;
                case "click":
                    Button button = Find<Button>(rest);
                    // The click runs inside the next frame.
                    EngineLoop.Frame(() => button.Click());
                    break;
                case "slide":
                    Slider slider = Find<Slider>(words[1]);
                    EngineLoop.Frame(() => slider.value = Number(words[2]));
                    break;
                case "type":
                    InputField field = Find<InputField>(words[1]);
                    // A missing text word empties the field.
                    EngineLoop.Frame(() => field.text = words.Length > 2 ? words[2] : "");
                    break;
                case "touch":
                    // Every number after "touch" is read, in x y pairs.
                    Touches(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(Number).ToArray());
                    EngineLoop.Frame();
                    break;
                case "background":
                    EngineLoop.Pause(true);
                    break;
                case "foreground":
                    EngineLoop.Pause(false);
                    break;
                case "show":
                    return Show();
                case "load":
                    EngineLoop.LoadScene(words[1]);
                    break;
                default:
                    return "unknown command: " + words[0] + "\n";
            }
            return "";
        }

        /// <summary>The text of every active Text, TextMesh and InputField, with its object's name.</summary>
        public static string Show()
        {
            // Text entries are listed only when enabled and non-empty, and TextMesh only when
            // non-empty. InputFields are always listed, with their text in brackets, so an empty
            // field still shows as "[]".
            StringBuilder screen = new StringBuilder();
            foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
                if (text.enabled && !string.IsNullOrEmpty(text.text))
                    screen.Append(text.name).Append(": ").Append(text.text).Append('\n');
            foreach (TextMesh text in UnityEngine.Object.FindObjectsOfType<TextMesh>())
                if (!string.IsNullOrEmpty(text.text))
                    screen.Append(text.name).Append(": ").Append(text.text).Append('\n');
            foreach (InputField field in UnityEngine.Object.FindObjectsOfType<InputField>())
                screen.Append(field.name).Append(": [").Append(field.text).Append("]\n");
            return screen.ToString();
        }

        /// <summary>The active component of that type on the object of that name.</summary>
        public static T Find<T>(string name) where T : Component
        {
            // If several objects share the name, the first one FindObjectsOfType returns is taken.
            T found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);
            if (found == null)
                throw new ArgumentException("no active " + typeof(T).Name + " named " + name);
            return found;
        }

        /// <summary>Fingers on the screen at x y pairs; a finger that was down before has moved.</summary>
        static void Touches(float[] xy)
        {
            Touch[] before = Input.touches;
            // A trailing unpaired number is dropped by the integer division.
            Touch[] now = new Touch[xy.Length / 2];
            for (int i = 0; i < now.Length; i++)
            {
                now[i].position = new Vector2(xy[2 * i], xy[2 * i + 1]);
                // Fingers are matched to the previous frame by index. With one earlier touch at
                // (100,200), "touch 110 200 300 400" gives finger 0 Moved with delta (10,0) and
                // finger 1 Began with delta zero. A lifted finger simply drops out of the array.
                now[i].phase = i < before.Length ? TouchPhase.Moved : TouchPhase.Began;
                now[i].deltaPosition = i < before.Length ? now[i].position - before[i].position : Vector2.zero;
            }
            Input.SetTouches(now);
        }

        static float Number(string word)
        {
            // Invariant culture makes "0.5" parse the same under any locale.
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        static KeyCode Key(string word)
        {
            // Matching ignores case, so "space" gives KeyCode.Space.
            return (KeyCode)Enum.Parse(typeof(KeyCode), word, true);
        }
    }
}
