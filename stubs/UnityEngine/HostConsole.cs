// Stand-in for the Unity engine: the text console that plays the part of the player (taps, waits, screen, keys).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class HostConsole
    {
        /// <summary>
        /// Reads commands one a line and runs frames in real time between them:
        /// tap PATH|LABEL, wait SECONDS, screen, swipe left|right, key KEY, focus on|off, quit.
        /// </summary>
        public static void Run(TextReader input, TextWriter output)
        {
            var lines = new BlockingCollection<string>();
            Task.Run(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            });
            while (!Host.QuitRequested)
            {
                if (!lines.TryTake(out var line, 0))
                {
                    if (lines.IsCompleted) { Host.Quit(); break; }
                    Host.RunRealTime(1f / 30f);
                    continue;
                }
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                output.WriteLine(Execute(line));
                output.Flush();
                if (!Host.QuitRequested) Host.RunRealTime(0.1f);
            }
        }

        /// <summary>Runs one command and returns what it prints.</summary>
        public static string Execute(string line)
        {
            int space = line.IndexOf(' ');
            string cmd = space < 0 ? line : line.Substring(0, space);
            string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (cmd)
            {
                case "tap":
                    Tap(arg, out var message);
                    return message;
                case "wait":
                    if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
                        return "wait needs a number of seconds";
                    Host.RunRealTime(seconds);
                    return "waited " + arg + "s";
                case "screen":
                    return Screen();
                case "swipe":
                    if (arg != "left" && arg != "right") return "swipe left|right";
                    Swipe(arg == "left");
                    return "swiped " + arg;
                case "key":
                    if (!Enum.TryParse(arg, true, out KeyCode key) || key == KeyCode.None) return "unknown key: " + arg;
                    Input.PressKey(key);
                    return "pressed " + key;
                case "focus":
                    if (arg != "on" && arg != "off") return "focus on|off";
                    Host.SetFocus(arg == "on");
                    return "focus " + arg;
                case "quit":
                    Host.Quit();
                    return "bye";
                default:
                    return "unknown command: " + line + " (tap, wait, screen, swipe, key, focus, quit)";
            }
        }

        /// <summary>A finger drag across the screen, which the game reads as a swipe.</summary>
        public static void Swipe(bool left)
        {
            var from = new Vector2(UnityEngine.Screen.width * 0.5f, UnityEngine.Screen.height * 0.5f);
            Input.Swipe(from, from + new Vector2(left ? -300f : 300f, 0f));
        }

        /// <summary>
        /// Clicks what a player would hit at the path (names joined by '/'), or the OnGUI button with that label.
        /// False, with the reason, for what a player could not press.
        /// </summary>
        public static bool Tap(string path, out string message)
        {
            var objects = Host.LiveObjects().Where(g => Host.PathOf(g) == path).ToList();
            var go = objects.FirstOrDefault(g => g.activeInHierarchy) ?? objects.FirstOrDefault();
            if (go == null)
            {
                GUIPass.Run(path, out bool tapped);
                message = tapped ? "tapped GUI button " + path : "nothing at " + path;
                return tapped;
            }
            if (!go.activeInHierarchy) { message = "refused: " + path + " is not active"; return false; }

            // No raycast is made, because the object is found by its path. An element in front of
            // it, a raycastTarget turned off or a CanvasGroup that does not block raycasts
            // therefore does not stop the tap. In Unity these would stop it, since the event
            // system picks the object under the pointer.
            var target = Handler<IPointerClickHandler>(go);
            if (target == null) { message = "refused: nothing to tap at " + path; return false; }
            var selectable = target.GetComponents<Selectable>().FirstOrDefault(s => s.isActiveAndEnabled);
            // A non-interactable CanvasGroup refuses taps on any handler here, even one with no
            // Selectable. In Unity that flag only makes Selectables non-interactable, and the
            // click still reaches other handlers.
            string why =
                !CanvasGroup.Allow(target.transform, g => g.interactable) ? "a CanvasGroup above it is not interactable" :
                selectable != null && !selectable.IsInteractable() ? "it is not interactable" : null;
            if (why != null) { message = "refused: " + path + ": " + why; return false; }

            // The event data keeps its default position, button and raycast fields. Unity's input
            // module fills these from the pointer and the hit.
            var data = new PointerEventData(EventSystem.current);
            Send<IPointerDownHandler>(Handler<IPointerDownHandler>(go), h => h.OnPointerDown(data));
            Send<IPointerUpHandler>(Handler<IPointerUpHandler>(go), h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            message = "tapped " + Host.PathOf(target);
            return true;
        }

        // The nearest object from go up whose enabled component takes the event, as the event system bubbles it.
        static GameObject Handler<T>(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (Receivers<T>(t.gameObject).Any()) return t.gameObject;
            return null;
        }

        static IEnumerable<T> Receivers<T>(GameObject go) =>
            go.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>();

        static void Send<T>(GameObject go, Action<T> call)
        {
            if (go == null) return;
            foreach (var h in Receivers<T>(go).ToList())
            {
                try { call(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Every active Text (path: text), the AudioSources playing, the buttons and toggles a player can press, and the OnGUI labels and buttons.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (var root in Host.Roots().Where(g => g.activeInHierarchy)) Describe(root, sb);
            foreach (var (button, text) in GUIPass.Run(null, out _))
                sb.AppendLine((button ? "gui-button " : "gui-label ") + text);
            return sb.ToString().TrimEnd();
        }

        static void Describe(GameObject go, StringBuilder sb)
        {
            string path = Host.PathOf(go);
            foreach (var text in go.GetComponents<Text>())
                if (text.isActiveAndEnabled && !string.IsNullOrEmpty(text.text))
                    sb.AppendLine("text " + path + ": " + text.text.Replace("\n", "\\n"));
            foreach (var audio in go.GetComponents<AudioSource>())
                if (audio.isPlaying)
                    sb.AppendLine("audio " + path + ": " + audio.clip.name + (audio.mute ? " (muted)" : audio.volume == 0f ? " (volume 0)" : ""));
            if (Receivers<IPointerClickHandler>(go).Any() && CanvasGroup.Allow(go.transform, g => g.interactable))
            {
                var selectable = go.GetComponents<Selectable>().FirstOrDefault(s => s.isActiveAndEnabled);
                if (selectable is Toggle toggle) { if (toggle.IsInteractable()) sb.AppendLine("toggle " + path + (toggle.isOn ? " on" : " off")); }
                else if (selectable is Button) { if (selectable.IsInteractable()) sb.AppendLine("button " + path); }
                else if (selectable == null) sb.AppendLine("tappable " + path);
            }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeInHierarchy) Describe(child.gameObject, sb);
        }
    }
}
