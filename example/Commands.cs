// The typed commands: the user's input to the running app, and what the user would see.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EasyAR;
using UnityEngine;
using UnityEngine.UI;

public static class Commands {
    /// <summary>
    /// Every command that lets time pass calls step, so replacing it changes the pacing of all of
    /// them; Program installs a version that also sleeps.
    /// </summary>
    public static Action step = Host.Frame;

    public static string Run(string line) {
        // Only the first space splits: "type Username alice smith" gives the command "type" and
        // rest "Username alice smith".
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        // Each word of rest becomes a number, and a word that does not parse becomes 0. Too few
        // words leave the array short, and the indexing below throws into the catch.
        float[] numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => float.TryParse(w, out float n) ? n : 0).ToArray();
        try {
            switch (words[0]) {
                case "show": return Show();
                case "type":
                    string[] field = rest.Split(' ', 2);
                    // The first word names the field by object name or label; the rest, spaces
                    // kept, becomes its text, or empty text when nothing follows.
                    Find<InputField>(field[0]).text = field.Length > 1 ? field[1] : "";
                    return "";
                case "click": return Click(rest);
                case "back":
                    // Pressed keys are cleared at the end of every frame, so a frame is stepped at
                    // once for scripts to see Escape.
                    Input.keysDown.Add(KeyCode.Escape);
                    step();
                    return "";
                case "camera":
                    // An empty path clears cameraFrame; otherwise the file's bytes set the
                    // texture's size and pixels, and a missing file throws into the catch.
                    ImageTrackerBehaviour.cameraFrame = rest == "" ? null : new Texture2D(2, 2);
                    ImageTrackerBehaviour.cameraFrame?.LoadImage(File.ReadAllBytes(rest));
                    return "";
                case "drag":
                    Input.mousePressed = true;
                    // One frame per 50 pixels along the longer axis, rounded up: "drag 0 0 100
                    // 300" gives length 300, 6 frames, and 7 positions from (0,0) to (100,300).
                    float length = Math.Max(Math.Abs(numbers[2] - numbers[0]), Math.Abs(numbers[3] - numbers[1]));
                    Move((int)Math.Ceiling(length / 50), t => Input.mousePosition = new Vector3(numbers[0] + (numbers[2] - numbers[0]) * t, numbers[1] + (numbers[3] - numbers[1]) * t, 0));
                    Input.mousePressed = false;
                    step();
                    return "";
                case "pinch":
                    // The fingers go from a to b pixels apart in 10 steps, around the middle of
                    // the 1080 by 1920 screen that Screen reports.
                    Move(10, t => Input.touches = Fingers(numbers[0] + (numbers[1] - numbers[0]) * t));
                    Input.touches = new Touch[0];
                    step();
                    return "";
                case "wait":
                    // Seconds become whole frames of Host.deltaTime: "wait 1" steps 30 frames, and
                    // "wait 0.01" rounds to 0 and steps none.
                    for (int i = 0; i < Math.Round(numbers[0] / Host.deltaTime); i++) {
                        step();
                    }
                    return "";
                case "quit":
                    Host.quit = true;
                    return "";
                default: return "unknown command: " + line;
            }
        } catch (Exception e) {
            // Any failure, such as an unknown name or missing numbers, becomes one output line, so
            // the command loop keeps running.
            return "can't " + line + ": " + e.Message;
        }
    }

    /// <summary>
    /// Calls at frames + 1 times with t evenly from 0 to 1, stepping after each; zero frames gives
    /// one call with t = 1.
    /// </summary>
    static void Move(int frames, Action<float> at) {
        for (int i = 0; i <= frames; i++) {
            at(frames == 0 ? 1 : (float)i / frames);
            step();
        }
    }

    static Touch[] Fingers(float apart) {
        return new[] { new Touch { position = new Vector2(540 - apart / 2, 960) }, new Touch { position = new Vector2(540 + apart / 2, 960) } };
    }

    /// <summary>
    /// Visits a parent before its children; an inactive object hides its whole subtree, whatever
    /// its children's own flags.
    /// </summary>
    static IEnumerable<GameObject> Shown(GameObject o) {
        return o.activeSelf ? new[] { o }.Concat(Enumerable.Range(0, o.transform.childCount).SelectMany(i => Shown(o.transform.GetChild(i).gameObject))) : new GameObject[0];
    }

    static IEnumerable<T> Shown<T>() where T : Component {
        return Host.roots.SelectMany(Shown).Select(o => o.GetComponent<T>()).Where(c => c != null);
    }

    static T Find<T>(string name) where T : Component {
        return Shown<T>().FirstOrDefault(c => c.name == name || Label(c) == name) ?? throw new ArgumentException("nothing named " + name + " on screen");
    }

    static string Label(Component c) {
        // Child 0's Text is the label, as Scenes.Item builds items; null when there is no child or
        // it has no Text.
        return c.transform.childCount > 0 ? c.transform.GetChild(0).GetComponent<Text>()?.text : null;
    }

    static string Click(string name) {
        Button button = Find<Button>(name);
        if (!button.interactable) {
            return name + " can't be pressed";
        }
        // Listeners run at once, with no frame stepped; anything they start waits for the next
        // step.
        button.onClick.Invoke();
        return "";
    }

    static string Show() {
        var screen = new StringBuilder();
        foreach (GameObject o in Host.roots.SelectMany(Shown)) {
            Text text = o.GetComponent<Text>();
            InputField field = o.GetComponent<InputField>();
            Button button = o.GetComponent<Button>();
            Image image = o.GetComponent<Image>();
            MeshFilter model = o.GetComponent<MeshFilter>();
            // Text directly under a button is skipped, since the button's own line shows it as the
            // label.
            if (text != null && o.transform.parent?.GetComponent<Button>() == null) {
                screen.AppendLine("text " + o.name + ": " + text.text);
            }
            if (field != null) {
                screen.AppendLine("field " + o.name + ": " + field.text + (field.interactable ? "" : " (disabled)"));
            }
            if (button != null) {
                screen.AppendLine("button " + (Label(button) ?? o.name) + (button.interactable ? "" : " (greyed)"));
            }
            if (image != null) {
                screen.AppendLine("image " + o.name + ": " + (image.sprite == null ? "none" : image.sprite.texture.width + "x" + image.sprite.texture.height));
            }
            if (model != null) {
                System.Numerics.Quaternion r = o.transform.localRotation;
                screen.AppendLine("model " + o.name + " scale " + o.transform.localScale + $" rotation ({r.X:0.##}, {r.Y:0.##}, {r.Z:0.##}, {r.W:0.##})"
                    + (o.GetComponent<Animation>()?.isPlaying == true ? " playing" : ""));
            }
        }
        return screen.ToString().TrimEnd();
    }
}
