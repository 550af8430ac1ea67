// The host's commands: key, scroll, click, type, set and show (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Commands {
    static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();
    static readonly CultureInfo ivc = CultureInfo.InvariantCulture;

    internal static void Clear() => held.Clear();

    // Runs one frame with the keys that are held for it.
    public static void Frame() {
        foreach (KeyCode k in held.Keys) Input.SetKey(k, true);
        Host.Frame();
        foreach (KeyCode k in held.Keys.ToList())
            if (--held[k] <= 0) {
                held.Remove(k);
                Input.SetKey(k, false);
            }
    }

    public static void Apply(string line) {
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 2) return;
        string name = words[1], rest = "";
        if (words[0] == "key" || words[0] == "type" || words[0] == "set") {
            string[] parts = name.Split(' ', 2);
            name = parts[0];
            rest = parts.Length > 1 ? parts[1] : "";
        }
        if (words[0] == "key") {
            int frames = rest == "" ? 1 : Math.Max(1, (int)Math.Round(float.Parse(rest, ivc) / Time.deltaTime));
            held[Enum.Parse<KeyCode>(name)] = frames;
            return;
        }
        if (words[0] == "scroll") {
            Input.Scroll(float.Parse(name, ivc));
            return;
        }
        GameObject target = GameObject.Find(name);
        if (target == null) {
            Console.WriteLine("no object " + name);
            return;
        }
        switch (words[0]) {
            case "click":
                if (target.GetComponent<Button>() is Button button) {
                    if (button.interactable) button.onClick.Invoke();
                } else if (target.GetComponent<Toggle>() is Toggle toggle) {
                    toggle.isOn = !toggle.isOn;
                } else {
                    Input.mousePosition = Camera.main.WorldToScreenPoint(target.transform.position);
                    held[KeyCode.Mouse0] = 1;
                }
                break;
            case "type":
                InputField field = target.GetComponent<InputField>();
                field.text = rest;
                field.onEndEdit.Invoke(rest);
                break;
            case "set":
                if (target.GetComponent<Slider>() is Slider slider) slider.value = float.Parse(rest, ivc);
                else target.GetComponent<Dropdown>().value = int.Parse(rest, ivc);
                break;
            case "show":
                Show(target.transform, name);
                break;
        }
    }

    static void Show(Transform t, string path) {
        Vector3 angles = t.eulerAngles;
        string line = path + " " + t.position + (angles.magnitude > 0.5f ? " rotated " + angles : "") + (t.gameObject.activeSelf ? "" : " (inactive)");
        foreach (Component c in t.GetComponents<Component>()) {
            if (c is Text text) line += " \"" + text.text + "\"";
            if (c is Renderer r) line += " [" + string.Join(", ", r.materials.Select(m => m ? m.name : "none")) + "]";
            if (c is Image image) line += " image " + (image.enabled ? "on" : "off") + (image.sprite ? " " + image.sprite.name : "");
            if (c is InputField field) line += " \"" + field.text + "\"";
            if (c is Toggle toggle) line += toggle.isOn ? " on" : " off";
            if (c is Slider slider) line += " " + slider.value;
            if (c is Dropdown dropdown) line += " " + dropdown.value;
            if (c is Light light) line += " light " + (light.enabled ? "on" : "off");
        }
        Console.WriteLine(line);
        for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i), path + "/" + t.GetChild(i).name);
    }
}
