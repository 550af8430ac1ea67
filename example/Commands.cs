// The host's commands: key, scroll, click, type, set and show (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Commands {
    /// <summary>
    /// Keys to hold, each mapped to the number of frames it still stays down. Frame counts these
    /// down and releases a key when its count reaches zero.
    /// </summary>
    static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();
    static readonly CultureInfo ivc = CultureInfo.InvariantCulture;

    /// <summary>
    /// Empties the held keys without releasing them in Input. Scene.Build calls it before it builds
    /// a new scene.
    /// </summary>
    internal static void Clear() => held.Clear();

    // Runs one frame with the keys that are held for it.
    public static void Frame() {
        // Keys go down before the frame runs, so the scripts see them as held for that whole
        // frame.
        foreach (KeyCode k in held.Keys) Input.SetKey(k, true);
        Host.Frame();
        // Iterates over a copy of the keys, because removing entries from the dictionary while
        // enumerating it would throw. A key stored with 3 is down for three frames and is released
        // at the end of the third.
        foreach (KeyCode k in held.Keys.ToList())
            if (--held[k] <= 0) {
                held.Remove(k);
                Input.SetKey(k, false);
            }
    }

    public static void Apply(string line) {
        // Splits off the command word and keeps the rest whole, so click and show can name objects
        // with spaces, such as Main Camera. A line with no second word does nothing.
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 2) return;
        string name = words[1], rest = "";
        // These commands take an argument after the name, so for them the name ends at the first
        // space.
        if (words[0] == "key" || words[0] == "type" || words[0] == "set") {
            string[] parts = name.Split(' ', 2);
            name = parts[0];
            rest = parts.Length > 1 ? parts[1] : "";
        }
        if (words[0] == "key") {
            float seconds = 0;
            // Seconds are optional and read in invariant culture. They become a frame count of at
            // least one: with a deltaTime of 0.02, 0.5 seconds gives 25 frames, and no seconds
            // gives one frame.
            if (!Enum.TryParse(name, out KeyCode key) || rest != "" && !float.TryParse(rest, NumberStyles.Float, ivc, out seconds))
                Console.WriteLine("no key " + name + " or seconds " + rest);
            else held[key] = Math.Max(1, (int)Math.Round(seconds / Time.deltaTime));
            return;
        }
        if (words[0] == "scroll") {
            if (float.TryParse(name, NumberStyles.Float, ivc, out float amount)) Input.Scroll(amount);
            else Console.WriteLine("no amount " + name);
            return;
        }
        // Names may be slash paths, and only active objects are found.
        GameObject target = GameObject.Find(name);
        if (target == null) {
            Console.WriteLine("no object " + name);
            return;
        }
        switch (words[0]) {
            case "click":
                // A button is pressed and a toggle flipped only while interactable. Any other
                // object gets a mouse click at its screen position, with the left button held for
                // one frame.
                if (target.GetComponent<Button>() is Button button) {
                    if (button.interactable) button.onClick.Invoke();
                } else if (target.GetComponent<Toggle>() is Toggle toggle) {
                    if (toggle.interactable) toggle.isOn = !toggle.isOn;
                } else {
                    Input.mousePosition = Camera.main.WorldToScreenPoint(target.transform.position);
                    held[KeyCode.Mouse0] = 1;
                }
                break;
            case "type":
                if (target.GetComponent<InputField>() is InputField field) {
                    // Sets the text, then fires onEndEdit with that text, as if the user had
                    // finished editing.
                    field.text = rest;
                    field.onEndEdit.Invoke(rest);
                } else Console.WriteLine("no input field " + name);
                break;
            case "set":
                // The value is parsed before the component is checked. A dropdown takes it
                // truncated toward zero, so 2.7 selects index 2.
                if (!float.TryParse(rest, NumberStyles.Float, ivc, out float value)) Console.WriteLine("no value " + rest);
                else if (target.GetComponent<Slider>() is Slider slider) slider.value = value;
                else if (target.GetComponent<Dropdown>() is Dropdown dropdown) dropdown.value = (int)value;
                else Console.WriteLine("no slider or dropdown " + name);
                break;
            case "show":
                Show(target.transform, name);
                break;
        }
    }

    static void Show(Transform t, string path) {
        Vector3 angles = t.eulerAngles;
        // Rotation is printed only when the Euler angles vector is longer than 0.5. Inactive
        // objects are marked but still listed.
        string line = path + " " + t.position + (angles.magnitude > 0.5f ? " rotated " + angles : "") + (t.gameObject.activeSelf ? "" : " (inactive)");
        foreach (Component c in t.GetComponents<Component>()) {
            if (c is Text text) line += " \"" + text.text + "\"";
            // Empty material slots print as none.
            if (c is Renderer r) line += " [" + string.Join(", ", r.materials.Select(m => m ? m.name : "none")) + "]";
            if (c is Image image) line += " image " + (image.enabled ? "on" : "off") + (image.sprite ? " " + image.sprite.name : "");
            if (c is InputField field) line += " \"" + field.text + "\"";
            if (c is Toggle toggle) line += toggle.isOn ? " on" : " off";
            if (c is Slider slider) line += " " + slider.value;
            if (c is Dropdown dropdown) line += " " + dropdown.value;
            if (c is Light light) line += " light " + (light.enabled ? "on" : "off");
        }
        Console.WriteLine(line);
        // Each child is printed under its parent's path plus /name, which is the slash form that
        // GameObject.Find accepts.
        for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i), path + "/" + t.GetChild(i).name);
    }
}
