// The host's commands, as the README lists them: taps, pointer events and drags on UI objects,
// touches and swipes on the screen, waits, the inspector (set, button) and a dump of the scene.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Plays typed commands against the scene the engine builds. Start clears the engine, registers the
/// scenes and loads the title. Run splits one line on spaces and sends it to a helper that does one
/// of three things: it calls pointer, click or drag handler interfaces directly on an object found
/// by path, it feeds touches through Input, or it edits components by reflection. Most commands
/// then step the engine a fixed number of frames through Frames, so the handlers' effects are in
/// place before the next line is read. A failing command prints its error, and only "quit" makes
/// Run return false.
/// </summary>
public class Host
{
    /// <summary>Registers the scenes and prefabs and opens the title scene.</summary>
    public void Start()
    {
        Engine.Clear();
        // NextStageNo is set through the type name, so it is static. It is given -1 here, before
        // any scene exists, rather than by a scene object.
        GameManager.NextStageNo = -1;
        Scenes.Register();
        Engine.LoadScene("title");
        // Steps the freshly loaded title scene once before the first command is read.
        Frames(1);
    }

    /// <summary>Runs one command; false on quit.</summary>
    public bool Run(string line)
    {
        // Empty entries are dropped, so runs of spaces do not create empty arguments; for example
        // "click  Title/Start" gives two entries. Only the space character separates arguments.
        var a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return true;
        // A missing argument throws IndexOutOfRangeException and a bad number throws
        // FormatException. Both are caught below and printed, so a typo does not end the session.
        try
        {
            switch (a[0])
            {
                case "quit":
                    return false;
                case "click":
                    Click(Target(a[1]));
                    Frames(2);
                    break;
                case "down":
                case "up":
                case "exit":
                    Pointer(Target(a[1]), a[0]);
                    Frames(2);
                    break;
                case "drag":
                    Drag(Target(a[1]), Target(a[2]), F(a[3]), F(a[4]));
                    Frames(1);
                    break;
                case "touch":
                    // Uses the same screen point for the finger down and the finger up, which
                    // makes a tap.
                    Swipe(new Vector3(F(a[1]), F(a[2]), 0f), new Vector3(F(a[1]), F(a[2]), 0f));
                    break;
                case "cell":
                    // Takes a grid cell x, z and aims at its centre on the y = 0 plane. For
                    // example, "cell 2 3" projects world (2.5, 0, 3.5) to the screen through the
                    // main camera.
                    var p = Camera.main.WorldToScreenPoint(new Vector3(F(a[1]) + 0.5f, 0f, F(a[2]) + 0.5f));
                    Swipe(p, p);
                    break;
                case "swipe":
                    Swipe(new Vector3(F(a[1]), F(a[2]), 0f), new Vector3(F(a[3]), F(a[4]), 0f));
                    break;
                case "wait":
                    // Converts seconds at 60 frames each. "wait 0.5" runs 30 frames, "wait 0.01"
                    // rounds 0.6 up to 1 frame, and zero or a negative value runs none.
                    Frames((int)Math.Round(F(a[1]) * 60));
                    break;
                case "set":
                    // The value is the rest of the line joined by single spaces, so it may contain
                    // spaces, but runs of spaces collapse to one.
                    Set(Target(a[1]), a[2], string.Join(" ", a.Skip(3)));
                    Frames(1);
                    break;
                case "button":
                    InspectorButton(Target(a[1]), a[2]);
                    Frames(1);
                    break;
                case "dump":
                    Console.Write(Dump(a.Length > 1 ? a[1] : null));
                    break;
                default:
                    Console.WriteLine("unknown command: " + a[0]);
                    break;
            }
        }
        catch (Exception e) when (!(e is TargetInvocationException))
        {
            Console.WriteLine(e.Message);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogError(e.InnerException);
        }
        return true;
    }

    public static void Frames(int n)
    {
        // A count of zero or less steps nothing.
        for (var i = 0; i < n; i++) Engine.Frame();
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same whatever the machine's locale.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// The throw expression turns a failed lookup into an ArgumentException, which Run prints.
    /// </summary>
    static GameObject Target(string path) => GameObject.Find(path) ?? throw new ArgumentException("no active object " + path);

    /// <summary>
    /// All is true for an empty set, so an object with no raycast filters always takes touches.
    /// Each filter is asked about the current Input.mousePosition.
    /// </summary>
    static bool TakesTouches(GameObject go) => go.GetComponents<ICanvasRaycastFilter>().All(f => f.IsRaycastLocationValid(Input.mousePosition, Camera.main));

    /// <summary>A tap: pointer down, up, then the click handlers.</summary>
    public static void Click(GameObject go)
    {
        if (!TakesTouches(go))
        {
            Console.WriteLine(go.name + " takes no touches");
            return;
        }
        // Handlers are looked up only on this object, never on its parents. They fire in the order
        // of a real tap: down, then up, then click.
        var ped = new PointerEventData { pointerPress = go, lastPress = go, pointerEnter = go };
        foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(ped);
        foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(ped);
        foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(ped);
    }

    static void Pointer(GameObject go, string kind)
    {
        // Unlike Click, this leaves lastPress unset, and it skips the raycast-filter check.
        var ped = new PointerEventData { pointerPress = go, pointerEnter = go };
        if (kind == "down") foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(ped);
        if (kind == "up") foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(ped);
        if (kind == "exit") foreach (var h in go.GetComponents<IPointerExitHandler>()) h.OnPointerExit(ped);
    }

    /// <summary>A drag in a scroll view that starts on target and ends dx, dy away, still over it.</summary>
    static void Drag(GameObject scroll, GameObject target, float dx, float dy)
    {
        // Walks up from the target to the nearest object that has a click handler, counting the
        // target itself. That object is reported as the pressed one; if there is none, press ends
        // null and pointerPress stays null.
        var press = target.transform;
        while (press != null && press.gameObject.GetComponent<IPointerClickHandler>() == null) press = press.parent;
        // The press position is fixed, and the current position is that point moved by dx, dy.
        var ped = new PointerEventData
        {
            pressPosition = new Vector2(540f, 960f),
            position = new Vector2(540f + dx, 960f + dy),
            pointerPress = press?.gameObject,
            lastPress = press?.gameObject,
            pointerEnter = target,
        };
        // Begin, drag and end all receive the same event in one call, so the scroll view sees a
        // single drag step.
        foreach (var h in scroll.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(ped);
        foreach (var h in scroll.GetComponents<IDragHandler>()) h.OnDrag(ped);
        foreach (var h in scroll.GetComponents<IEndDragHandler>()) h.OnEndDrag(ped);
    }

    /// <summary>The finger down at one point for a frame, up at the other the next.</summary>
    public static void Swipe(Vector3 from, Vector3 to)
    {
        // Each touch state is held for one frame so that one update sees the finger down and the
        // next sees it up.
        Input.SetTouch(from, true, false);
        Frames(1);
        Input.SetTouch(to, false, true);
        Frames(1);
    }

    /// <summary>The inspector: a public field or property of the object's components.</summary>
    static void Set(GameObject go, string field, string value)
    {
        // The first component with a public field, or a writable public property, of that name
        // wins. A field is preferred over a property on the same component, and a read-only
        // property moves the search on to the next component.
        foreach (var c in go.GetComponents<Component>())
        {
            var f = c.GetType().GetField(field);
            var p = c.GetType().GetProperty(field);
            var type = f?.FieldType ?? (p != null && p.CanWrite ? p.PropertyType : null);
            if (type == null) continue;
            // Enum values are parsed by name. Everything else goes through Convert.ChangeType in
            // the invariant culture, so "1.5" becomes 1.5f for a float field, and a value that
            // will not convert throws into Run's catch.
            object v = type.IsEnum ? Enum.Parse(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (f != null) f.SetValue(c, v);
            else p.SetValue(c, v);
            Console.WriteLine(go.name + "." + field + " = " + v);
            return;
        }
        Console.WriteLine(go.name + " has no field " + field);
    }

    /// <summary>The inspector button that a [ButtonAttribute] on the field draws.</summary>
    static void InspectorButton(GameObject go, string field)
    {
        foreach (var c in go.GetComponents<Component>())
        {
            // Only public fields carrying a ButtonAttribute count. The attribute names a
            // parameterless instance method, public or not, which is called on the same component.
            var attr = c.GetType().GetField(field)?.GetCustomAttribute<ButtonAttribute>();
            if (attr == null) continue;
            Console.WriteLine("[" + attr.Label + "]");
            c.GetType().GetMethod(attr.Method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(c, null);
            return;
        }
        Console.WriteLine(go.name + " has no button on " + field);
    }

    /// <summary>The active objects as a tree, with the state of their UI parts.</summary>
    public static string Dump(string path = null)
    {
        var sb = new StringBuilder();
        // Without a path, every active root object is dumped. With one, only the subtree under
        // that active object is dumped.
        var roots = path == null
            ? Engine.SceneObjects.Where(g => g.transform.parent == null && g.activeInHierarchy).ToList()
            : new[] { Target(path) }.ToList();
        foreach (var g in roots) Dump(g, 0, sb);
        return sb.ToString();
    }

    static void Dump(GameObject go, int depth, StringBuilder sb)
    {
        var p = go.transform.position;
        // Each line is indented two spaces per depth and shows the name and world position to at
        // most two decimals, for example "  Start (0, 0, 0) [button]".
        sb.Append(' ', depth * 2).Append(go.name).AppendFormat(CultureInfo.InvariantCulture, " ({0:0.##}, {1:0.##}, {2:0.##})", p.x, p.y, p.z);
        var text = go.GetComponent<Text>();
        if (text != null) sb.Append(" \"").Append(text.text).Append('"');
        var button = go.GetComponent<Button>();
        // A button counts as off when it is non-interactable or its component is disabled.
        if (button != null) sb.Append(button.interactable && button.enabled ? " [button]" : " [button off]");
        var slider = go.GetComponent<Slider>();
        if (slider != null) sb.AppendFormat(CultureInfo.InvariantCulture, " [slider {0:0.##}]", slider.value);
        var image = go.GetComponent<Image>();
        if (image != null && image.sprite != null) sb.AppendFormat(" [image {0}x{1}]", image.sprite.texture.width, image.sprite.texture.height);
        var raw = go.GetComponent<RawImage>();
        if (raw != null && raw.texture != null) sb.Append(" [image ").Append(raw.texture.name).Append(']');
        var fade = go.GetComponent<FadeManager>();
        if (fade != null) sb.Append(" [").Append(fade.GetFade()).Append(fade.IsFade() ? " running]" : " done]");
        var parts = go.GetComponent<PartsBase>();
        if (parts != null && parts.SetData != null) sb.AppendFormat(" [{0} {1} at {2},{3},{4}]", parts.SetData.Parts, parts.SetData.Dir, parts.SetData.x, parts.SetData.y, parts.SetData.h);
        sb.Append('\n');
        foreach (Transform child in go.transform)
        {
            // The parent is already active here, so activeSelf is enough to keep only children
            // that are active in the hierarchy.
            if (child.gameObject.activeSelf) Dump(child.gameObject, depth + 1, sb);
        }
    }
}
