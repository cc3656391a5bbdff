// The phone and the Unity player: sets the folders and the launch link, registers the scenes,
// loads "Menu", runs the frames and turns commands into the phone's input.
using System.Globalization;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Player
{
    /// <summary>Frames are paced to the clock (60 a second) when true, as fast as they run when not.</summary>
    public bool Paced { get; set; }

    public Player(string dataFolder, string launchLink, bool menu1)
    {
        Engine.Reset();
        Application.SetPaths(dataFolder, Path.Combine(AppContext.BaseDirectory, "StreamingAssets"));
        AndroidJavaObject.LaunchLink = launchLink;
        GvrViewer.HeadYaw = GvrViewer.HeadPitch = 0;
        Screen.SetResolution(1920, 1080, true);
        Scenes.Register(menu1);
        UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            var start = DateTime.UtcNow;
            Engine.Frame();
            if (Paced)
            {
                var left = TimeSpan.FromSeconds(Engine.FrameTime) - (DateTime.UtcNow - start);
                if (left > TimeSpan.Zero) Thread.Sleep(left);
            }
        }
    }

    public void Wait(float seconds) => Frames((int)Math.Ceiling(seconds / Engine.FrameTime));

    /// <summary>Runs frames until the condition holds, for at most the given seconds of clock time.</summary>
    public bool WaitFor(Func<bool> condition, float seconds = 20)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) return false;
            Frames(1);
            if (!Paced) Thread.Sleep(1);
        }
        return true;
    }

    /// <summary>The N-th active instance of a type, counted from 0.</summary>
    public static Component Find(string typeName, int index)
    {
        var all = Engine.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Component>())
            .Where(c => c.GetType().Name == typeName && (c is not Behaviour b || b.enabled)).ToList();
        return index < all.Count ? all[index] : null;
    }

    /// <summary>A tap on the control wired to Type[#N].Method, with ARG converted to its parameter (or parameters).</summary>
    public void Press(string target, string arg = null)
    {
        int dot = target.LastIndexOf('.');
        string typePart = target.Substring(0, dot), member = target.Substring(dot + 1);
        int index = 0, hash = typePart.IndexOf('#');
        if (hash >= 0) { index = int.Parse(typePart.Substring(hash + 1)); typePart = typePart.Substring(0, hash); }
        var component = Find(typePart, index) ?? throw new ArgumentException($"no active {typePart}#{index}");
        var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        var property = component.GetType().GetProperty(member, flags);
        if (property != null && property.CanWrite) { property.SetValue(component, Convert(arg, property.PropertyType)); }
        else
        {
            // ARG goes whole to a method of one parameter, else split at spaces, one word a parameter.
            var args = arg == null ? new string[0] : new[] { arg };
            var methods = component.GetType().GetMethods(flags).Where(m => m.Name == member).ToList();
            var method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length) ?? methods.First(m => m.GetParameters().Length == (args = arg?.Split(' ') ?? args).Length);
            method.Invoke(component, args.Select((a, i) => Convert(a, method.GetParameters()[i].ParameterType)).ToArray());
        }
        Frames(1);
    }

    static object Convert(string arg, Type type)
    {
        if (typeof(Component).IsAssignableFrom(type))
            return Engine.Objects.FirstOrDefault(o => o.name == arg)?.GetComponent(type) ?? throw new ArgumentException($"no {type.Name} named {arg}");
        if (typeof(GameObject) == type) return Engine.Objects.FirstOrDefault(o => o.name == arg);
        if (type.IsEnum) return Enum.Parse(type, arg);
        return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    static Touch T(int id, float x, float y, TouchPhase phase, Vector2 delta = default) =>
        new Touch { fingerId = id, position = new Vector2(x, y), phase = phase, deltaPosition = delta, tapCount = 1, deltaTime = Engine.FrameTime };

    public void Tap(float x, float y)
    {
        Input.SetTouches(T(0, x, y, TouchPhase.Began));
        Frames(1);
        Input.SetTouches(T(0, x, y, TouchPhase.Ended));
        Frames(1);
    }

    public void Drag(float x1, float y1, float x2, float y2, int steps = 20)
    {
        Input.SetTouches(T(0, x1, y1, TouchPhase.Began));
        Frames(1);
        Vector2 last = new Vector2(x1, y1);
        for (int i = 1; i <= steps; i++)
        {
            var p = new Vector2(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps);
            Input.SetTouches(T(0, p.x, p.y, TouchPhase.Moved, p - last));
            last = p;
            Frames(1);
        }
        Input.SetTouches(T(0, x2, y2, TouchPhase.Ended));
        Frames(1);
    }

    /// <summary>Two fingers about (x, y), their distance going from FROM to TO pixels.</summary>
    public void Pinch(float x, float y, float from, float to, int steps = 20)
    {
        Touch[] At(float d, TouchPhase phase, float prev) => new[] {
            T(0, x - d / 2, y, phase, new Vector2(-(d - prev) / 2, 0)), T(1, x + d / 2, y, phase, new Vector2((d - prev) / 2, 0)) };
        Input.SetTouches(At(from, TouchPhase.Began, from));
        Frames(1);
        float last = from;
        for (int i = 1; i <= steps; i++)
        {
            float d = from + (to - from) * i / steps;
            Input.SetTouches(At(d, TouchPhase.Moved, last));
            last = d;
            Frames(1);
        }
        Input.SetTouches(At(to, TouchPhase.Ended, to));
        Frames(1);
    }

    public void Look(float yaw, float pitch) { GvrViewer.HeadYaw = yaw; GvrViewer.HeadPitch = pitch; Frames(1); }
    public void Back() { GvrViewer.PressBack(); Frames(1); }
    public void Key(string name) { Input.PressKey(Enum.Parse<KeyCode>(name)); Frames(1); }

    /// <summary>One line for each thing on screen, with what a person would see there.</summary>
    public List<string> Show()
    {
        var lines = new List<string>();
        var cameras = CameraManager.Inst;
        bool headset = cameras && cameras.gvrViewer && cameras.gvrViewer.isActiveAndEnabled && cameras.gvrViewer.VRModeEnabled;
        if (headset) lines.Add("view headset");
        else if (cameras && cameras.monoCamera.isActiveAndEnabled && cameras.monoCamera.transform.eulerAngles is var e)
            lines.Add($"view flat yaw {e.y:0} pitch {Mathf.DeltaAngle(0, e.x):0} fov {cameras.monoCamera.fieldOfView:0.#}");
        foreach (var go in Engine.Objects.Where(o => o.activeInHierarchy))
        {
            float alpha = 1;
            for (var t = go.transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup g && g) alpha *= g.alpha;
            if (alpha <= 0) continue;
            string a = alpha < 1 ? $" alpha {alpha:0.##}" : "";
            if (go.GetComponent<CanvasGroup>() is CanvasGroup cg && cg) lines.Add($"panel {go.name}{a}");
            if (go.GetComponent<TMP_Text>() is TMP_Text text && text && text.text.Length > 0 && text.color.a > 0)
                lines.Add($"text {go.name} \"{text.text.Replace("\n", "\\n")}\"{(text.color.a < 1 ? $" alpha {alpha * text.color.a:0.##}" : a)}{Where(go, headset)}");
            if (go.GetComponent<Text>() is Text uiText && uiText && uiText.text.Length > 0)
                lines.Add($"text {go.name} \"{uiText.text}\"{a}");
            if (go.GetComponent<InputField>() is InputField field && field)
                lines.Add($"field {go.name} \"{field.text}\"{a}");
            if (go.GetComponent<RawImage>() is RawImage raw && raw && raw.texture != null)
                lines.Add($"image {go.name} {raw.texture.width}x{raw.texture.height}{a}");
            if (go.GetComponent<Image>() is Image image && image && image.sprite != null && image.color.a > 0)
                lines.Add($"image {go.name} {image.sprite.texture.width}x{image.sprite.texture.height} at {go.transform.localPosition} scale {go.transform.localScale.x:0.##}{a}");
            if (go.GetComponent<Collider>() && !go.GetComponent<Renderer>())
                lines.Add($"spot {go.name}{Where(go, headset)}");
            if (go.GetComponent<Reticle>() && go.GetComponent<Renderer>().sharedMaterial is Material m && m.color.a > 0)
                lines.Add($"reticle alpha {m.color.a:0.##} fill {m.GetFloat("_FillAmount"):0.##}");
            if (go.GetComponent<Renderer>() is Renderer r && r && r.enabled && r.sharedMaterial?.mainTexture is Texture tex)
            {
                float fade = Mathf.Min(r.sharedMaterial.HasFloat("_Color") ? r.sharedMaterial.GetFloat("_Color") : 1, r.sharedMaterial.color.a);
                lines.Add($"{go.name} {tex.width}x{tex.height}{Colour(tex)}{(fade < 1 ? $" fade {fade:0.##}" : "")}{Where(go, headset)}");
            }
        }
        return lines;
    }

    /// <summary>The colour at the middle of an image, as a person would see it.</summary>
    static string Colour(Texture tex) => tex is Texture2D t && t.GetPixel(t.width / 2, t.height / 2) is var c
        ? $" #{Mathf.RoundToInt(c.r * 255):x2}{Mathf.RoundToInt(c.g * 255):x2}{Mathf.RoundToInt(c.b * 255):x2}" : "";

    static string Where(GameObject go, bool headset)
    {
        var cameras = CameraManager.Inst;
        if (!cameras || go.GetComponent<RectTransform>() is RectTransform rt && !(go.GetComponent<TMP_Text>() is TextMeshPro)) return "";
        Vector3 p = go.transform.position;
        if (headset)
        {
            Vector3 d = (p - cameras.cardboardMain.transform.position).normalized;
            float yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg - GvrViewer.cameraOffsetForHost + GvrViewer.recenterForHost;
            float pitch = Mathf.Asin(d.y) * Mathf.Rad2Deg;
            return $" look {Mathf.DeltaAngle(0, yaw):0} {pitch:0}";
        }
        var s = cameras.monoCamera.WorldToScreenPoint(p);
        return s.z > 0 && s.x >= 0 && s.x <= Screen.width && s.y >= 0 && s.y <= Screen.height ? $" tap {s.x:0} {s.y:0}" : " off screen";
    }
}
