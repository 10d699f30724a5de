// Runs the game on the stand-in engine and takes the user's taps as typed commands:
//   tap <Class>[#n].<Method> [arg]   calls a public method of the n-th active component of that class
//   drag <Class>[#n] <x> <y>         drags that component to that position through its drag handlers
//   wait <seconds>                   runs frames for that much simulated time
//   show                             prints each active Text that holds text, as path: text
//   quit                             quits the application (the saves are written, as Unity does)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameHost
{
    readonly TextWriter output;

    public GameHost(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>Starts the program: a fresh engine with the Title scene, and its first frame.</summary>
    public void Start()
    {
        Engine.Reset();
        Engine.SceneBuilder = Scenes.Build;
        Engine.LoadSceneNow("Title");
        Engine.Frame();
    }

    public void Run(TextReader input)
    {
        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (!Exec(line)) return;
        }
        Engine.Quit();
    }

    /// <summary>Runs one command; false after quit.</summary>
    public bool Exec(string line)
    {
        string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        switch (words[0])
        {
            case "quit":
                Engine.Quit();
                return false;
            case "show":
                Show();
                break;
            case "wait":
                Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "tap":
                Tap(words[1], words.Length > 2 ? string.Join(" ", words.Skip(2)) : null);
                break;
            case "drag":
                Drag(words[1], float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture));
                break;
            default:
                output.WriteLine("unknown command: " + words[0]);
                break;
        }
        return true;
    }

    void Show()
    {
        foreach (GameObject go in Engine.Objects)
        {
            if (!go.activeInHierarchy) continue;
            Text text = go.GetComponent<Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
            {
                output.WriteLine(Engine.PathOf(go) + ": " + text.text.Replace("\n", "\\n"));
            }
        }
    }

    // "Class#n" or "Class": the n-th (from 0) active component of that class.
    Component FindComponent(string target)
    {
        string[] parts = target.Split('#');
        int index = parts.Length > 1 ? int.Parse(parts[1]) : 0;
        List<Component> list = Engine.ActiveComponents(parts[0]);
        if (index < list.Count) return list[index];
        output.WriteLine("no active " + target);
        return null;
    }

    void Tap(string target, string arg)
    {
        int dot = target.LastIndexOf('.');
        Component component = FindComponent(target.Substring(0, dot));
        if (component == null) return;
        string methodName = target.Substring(dot + 1);
        MethodInfo method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .Where(m => m.Name == methodName && m.GetParameters().Length == (arg == null ? 0 : 1))
            .Concat(component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .Where(m => m.Name == methodName && m.GetParameters().Length == 1 && m.GetParameters()[0].HasDefaultValue))
            .FirstOrDefault();
        if (method == null)
        {
            output.WriteLine("no public method " + methodName + (arg == null ? "()" : "(arg)") + " on " + component.GetType().Name);
            return;
        }
        object[] args = method.GetParameters().Select(p => arg == null ? p.DefaultValue : Convert(arg, p.ParameterType)).ToArray();
        Engine.Frame(() => method.Invoke(component, args));
    }

    static object Convert(string arg, Type type)
    {
        if (type.IsEnum) return Enum.Parse(type, arg);
        if (type == typeof(string)) return arg;
        return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    // The last drawn (hierarchy order) active graphic under t that takes raycasts and holds the point.
    static GameObject Raycast(Transform t, Vector2 point, GameObject hit)
    {
        if (!t.gameObject.activeSelf) return hit;
        Graphic g = t.GetComponent<Graphic>();
        Rect r = ((RectTransform)t).rect;
        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)t, point, null, out Vector2 p);
        if (g != null && g.enabled && g.raycastTarget && p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height) hit = t.gameObject;
        for (int i = 0; i < t.childCount; i++) hit = Raycast(t.GetChild(i), point, hit);
        return hit;
    }

    // A pointer pressed on the component, dragged to (x, y) and released there.
    void Drag(string target, float x, float y)
    {
        Component component = FindComponent(target);
        if (component == null) return;
        // The event system reaches only enabled behaviours.
        if (component is Behaviour b && !b.isActiveAndEnabled)
        {
            output.WriteLine(target + " is switched off");
            return;
        }
        GameObject go = component.gameObject;
        Vector2 start = go.transform.position;
        Vector2 end = new Vector2(x, y);
        // The pointer goes to the topmost graphic under it that takes raycasts: a cover drawn
        // above the component catches it.
        GameObject hit = null;
        foreach (GameObject root in Engine.Objects.Where(o => o.transform.parent == null)) hit = Raycast(root.transform, start, hit);
        Transform under = hit != null ? hit.transform : null;
        while (under != null && under != go.transform) under = under.parent;
        if (hit != null && under == null)
        {
            output.WriteLine(target + " is covered by " + Engine.PathOf(hit));
            return;
        }
        PointerEventData eventData = new PointerEventData { position = start, pressPosition = start };
        Engine.Frame(() =>
        {
            foreach (IPointerDownHandler h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(eventData);
            foreach (IBeginDragHandler h in go.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(eventData);
            eventData.delta = end - start;
            eventData.position = end;
            foreach (IDragHandler h in go.GetComponents<IDragHandler>()) h.OnDrag(eventData);
        });
        Engine.Frame(() =>
        {
            eventData.delta = new Vector2(0, 0);
            foreach (IEndDragHandler h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(eventData);
            foreach (IPointerUpHandler h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(eventData);
        });
    }
}
