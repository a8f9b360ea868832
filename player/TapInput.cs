// The player's taps: what the scenes' buttons would give, read as lines (see ../shared/ENGINE.md, "Input")
// and run between frames: wait N; tap TYPE.MEMBER [ARG]; type TYPE.FIELD TEXT; texts; touch [X Y]; key NAME; focus true|false.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TapInput
{
    const BindingFlags k_Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    readonly TextReader m_Reader;

    public TapInput(TextReader reader)
    {
        m_Reader = reader;
    }

    /// Runs lines up to the next "wait N" and gives N; -1 once the input has ended.
    public int RunToWait()
    {
        string line;
        while ((line = m_Reader.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            switch (words[0])
            {
                case "wait":
                    return int.Parse(words[1]);
                case "tap":
                    Tap(line, words[1], words.Length > 2 ? words[2] : null);
                    break;
                case "type":
                    TypeText(line, words[1], words.Length > 2 ? words[2] : "");
                    break;
                case "texts":
                    foreach (string text in Texts()) Console.WriteLine(text);
                    break;
                case "focus": // the game loses (false) or gets back (true) the focus, as when the player switches apps
                    Engine.Broadcast("OnApplicationFocus", words.Length > 1 && bool.Parse(words[1]));
                    break;
                case "touch": // a finger on the screen, where no button is: at X Y, or the middle
                    string[] at = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    Engine.Touch(at.Length > 2 ? new Vector2(float.Parse(at[1], CultureInfo.InvariantCulture), float.Parse(at[2], CultureInfo.InvariantCulture))
                        : new Vector2(Screen.width / 2f, Screen.height / 2f));
                    break;
                case "key": // a key pressed and let go, by its KeyCode name (the Android back button: Escape)
                    if (Enum.TryParse(words.Length > 1 ? words[1] : "", out KeyCode key)) Engine.Key(key);
                    else Report(line, "no such key");
                    break;
                default:
                    Report(line, "no such input");
                    break;
            }
        }
        return -1;
    }

    static void Report(string line, string what)
    {
        Console.WriteLine("[input] " + line + ": " + what);
    }

    /// The type that a name gives, by full or plain name: the game's, a library stand-in's or the engine's.
    public static Type FindType(string name)
    {
        var assemblies = new[] { typeof(Settings).Assembly, typeof(TMPro.TMP_Text).Assembly, typeof(GameObject).Assembly };
        return assemblies.Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name);
    }

    /// The K-th active behaviour that "TYPE" or "TYPE#K" names, in hierarchy order; null if there is none.
    static Component Find(string name)
    {
        int hash = name.IndexOf('#');
        int index = hash < 0 ? 1 : int.Parse(name.Substring(hash + 1));
        Type type = FindType(hash < 0 ? name : name.Substring(0, hash));
        if (type == null) return null;
        return Engine.rootObjects.SelectMany(root => root.GetComponentsInChildren(type, false))
            .Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).Skip(index - 1).FirstOrDefault();
    }

    /// "TYPE.MEMBER", or "TYPE.FIELD.MEMBER" (a member of what the behaviour's field holds): the longest prefix that
    /// names a type is the behaviour's.
    static bool Split(string target, out string owner, out string member)
    {
        int dot = target.LastIndexOf('.');
        for (int d = dot; d > 0; d = target.LastIndexOf('.', d - 1))
        {
            string type = target.Substring(0, d);
            if (FindType(type.Split('#')[0]) == null) continue;
            dot = d;
            break;
        }
        owner = dot < 0 ? target : target.Substring(0, dot);
        member = dot < 0 ? "" : target.Substring(dot + 1);
        return dot > 0;
    }

    /// The behaviour that "TYPE.FIELD...MEMBER" names and the member of what its fields lead to.
    static object Owner(string target, out string member)
    {
        Component owner = Split(target, out string ownerName, out member) ? Find(ownerName) : null;
        object holder = owner;
        while (holder != null && member.Contains('.'))
        {
            int dot = member.IndexOf('.');
            holder = Member(holder, member.Substring(0, dot));
            member = member.Substring(dot + 1);
        }
        return holder;
    }

    /// The field of that name, public or not, static or not, declared by the type or a base type; null if none.
    public static FieldInfo FindField(Type type, string name)
    {
        FieldInfo field = null;
        for (Type t = type; t != null && field == null; t = t.BaseType)
            field = t.GetField(name, k_Fields | BindingFlags.Static | BindingFlags.DeclaredOnly);
        return field;
    }

    static object Member(object owner, string member)
    {
        int bracket = member.IndexOf('[');
        if (bracket > 0) // "FIELD[N]": element N of the array or list the field holds
            return (Member(owner, member.Substring(0, bracket)) as System.Collections.IList)?[int.Parse(member.Substring(bracket + 1).TrimEnd(']'))];
        FieldInfo field = FindField(owner.GetType(), member);
        if (field != null) return field.GetValue(owner);
        PropertyInfo property = owner.GetType().GetProperty(member, k_Fields);
        return property != null && property.GetIndexParameters().Length == 0 ? property.GetValue(owner) : null;
    }

    /// Calls the public method with the argument converted to its parameter, or clicks the button, toggle or
    /// other selectable that the member holds (or that is on the GameObject it holds), as the scene's wiring and the event system do.
    static void Tap(string line, string target, string arg)
    {
        object owner = Owner(target, out string member);
        if (owner == null)
        {
            Report(line, "nothing active");
            return;
        }
        foreach (MethodInfo method in owner.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .Where(m => m.Name == member).OrderBy(m => Rank(m.GetParameters().FirstOrDefault()?.ParameterType)))
        {
            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Count(p => !p.IsOptional) > (arg == null ? 0 : 1) || (arg != null && parameters.Length == 0)) continue;
            object[] args = parameters.Select(p => Type.Missing).ToArray();
            if (arg != null && !TryConvert(arg, parameters[0].ParameterType, out args[0])) continue;
            try
            {
                method.Invoke(owner, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return;
        }
        object control = Member(owner, member);
        try
        {
            if (control is UnityEngine.Events.UnityEvent clicked)
            {
                clicked.Invoke(); // a button's own onClick: the click, as on a button that no field holds
                return;
            }
            if (control is GameObject holder) control = holder.GetComponents<Selectable>().FirstOrDefault();
            var selectable = control as Selectable;
            if (selectable == null && (control is IPointerDownHandler || control is IPointerUpHandler || control is IPointerClickHandler)
                && control is Behaviour handler && handler.isActiveAndEnabled)
                Touch(control); // a behaviour that takes the touch itself, as a tooltip's button
            else if (selectable == null)
                Report(line, "no public method or button takes that");
            else if (selectable == null || !selectable.isActiveAndEnabled)
                Report(line, "nothing active");
            else if (!selectable.interactable)
                Report(line, "not interactable");
            else if (control is Button button)
                button.onClick.Invoke();
            else if (control is Toggle toggle)
                toggle.isOn = !toggle.isOn;
            else if (control is Dropdown dropdown && arg != null && int.TryParse(arg, out int option))
                dropdown.value = option; // the option picked from its list
            else
                Touch(control); // the game's own buttons take the touch as the event system gives it
        }
        catch (Exception e)
        {
            Debug.LogException(e is TargetInvocationException invoked ? invoked.InnerException : e); // the event system logs what a listener throws
        }
    }

    /// The touch as the event system gives it: down, up, click.
    static void Touch(object control)
    {
        var touch = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
        (control as IPointerDownHandler)?.OnPointerDown(touch);
        (control as IPointerUpHandler)?.OnPointerUp(touch);
        (control as IPointerClickHandler)?.OnPointerClick(touch);
    }

    /// Numbers and true/false before enum names, and those before plain text.
    static int Rank(Type type)
    {
        if (type == null) return 0;
        if (type.IsPrimitive) return 1;
        return type.IsEnum ? 2 : 3;
    }

    /// The text as a value of the type: a number, true/false, an enum name, text, or the active behaviour
    /// that it names (TYPE or TYPE#K), such as the character that a touch on the screen picks.
    public static bool TryConvert(string arg, Type type, out object value)
    {
        value = null;
        try
        {
            if (typeof(Component).IsAssignableFrom(type))
            {
                value = Find(arg);
                if (!type.IsInstanceOfType(value)) return false;
            }
            else if (type.IsEnum)
            {
                if (!Enum.TryParse(type, arg, true, out value)) return false;
            }
            else
            {
                value = Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
            }
            return true;
        }
        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
        {
            return false;
        }
    }

    /// Sets the text of the input field that the field holds, with its change and end-edit events.
    static void TypeText(string line, string target, string text)
    {
        object owner = Owner(target, out string member);
        var field = owner == null ? null : Member(owner, member) as InputField;
        if (field == null || !field.isActiveAndEnabled)
        {
            Report(line, "nothing active");
            return;
        }
        try
        {
            field.text = text;
            field.onEndEdit.Invoke(field.text);
        }
        catch (Exception e)
        {
            Debug.LogException(e); // the event system logs what a listener throws
        }
    }

    /// Each active text on screen, as "path: text".
    public static List<string> Texts()
    {
        var lines = new List<string>();
        foreach (GameObject root in Engine.rootObjects)
            foreach (Graphic text in root.GetComponentsInChildren<Graphic>(false))
            {
                string value = (text as Text)?.text ?? (text as TMPro.TMP_Text)?.text;
                if (!text.isActiveAndEnabled || string.IsNullOrEmpty(value)) continue;
                string path = text.name;
                for (Transform t = text.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
                lines.Add(path + ": " + value);
            }
        return lines;
    }
}
