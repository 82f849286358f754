using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: loads the scene "BurgerRestaurant" and plays it on commands read line by line from
/// the file named on the command line, else from standard input. Input reaches the game only
/// through the stand-in's devices. Commands (keys are UnityEngine.InputSystem.Key names: W A S D
/// move, E interact, Space place/use, I inventory; or pad:CONTROL for a gamepad control such as
/// pad:buttonSouth, pad:start, pad:leftTrigger, pad:dpad/up):
///   press KEY            hold a key down
///   release KEY          let it go
///   tap KEY              press for one frame, then release
///   hold KEY SECONDS     press, play SECONDS, release
///   wait SECONDS         play SECONDS (60 frames a second)
///   pad NAME [PRODUCT]   plug in a gamepad (e.g. DualSenseGamepadHID) used by later pad commands
///   stick X Y            move the gamepad's left stick (a "Gamepad" is plugged in if none is)
///   mouse DX DY          move the mouse by this delta for one frame
///   click BUTTON         click a UI button by object name (when shown and interactable)
///   status               print money, day, mode, the player, placed furniture, shown texts
///   show OBJECT          print a scene object: active flag, position, components, children
///   get OBJECT MEMBER    print a field, property or parameterless method's result (private and
///                        static too; a.b.c goes deeper) of the object or its first component
///                        that has it; engine objects print their name, collections their items
///   set OBJECT FIELD V   set a field (number, bool, enum, text, scene object by name) of the first component that has it
///   call OBJECT METHOD [ARG...]  call a public method of the first component that has one taking
///                        that many arguments (read as set reads values); prints what it returns;
///                        MEMBER.METHOD calls it on what a get path gives (inputReader.EnableUI)
///   # text               comment
/// OBJECT is a scene object's name ("(Clone)" may be left out), the first active one of that name
/// unless NAME#N picks the N-th; Parent/Child looks for Child under Parent (e.g. Entrance/Fill); an
/// underscore may stand for a space (Main_Camera).
/// The game's log goes to standard output; the status is printed again at the end. Each run uses
/// a fresh save folder unless UNITY_PERSISTENT_DATA_PATH is set.
/// </summary>
public static class Program
{
    private const float FrameTime = 1f / 60f;

    private const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public
        | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>The gamepad pad commands use: the last one plugged in.</summary>
    private static Gamepad pad;

    public static int Main(string[] args)
    {
        string freshFolder = null;
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")))
        {
            freshFolder = Path.Combine(Path.GetTempPath(), "restaurant-example-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", freshFolder);
        }

        UnityEngine.Random.InitState(1);
        RestaurantScene.Register();
        SceneManager.LoadScene(RestaurantScene.GameplayScene);
        EngineLoop.Step(FrameTime);

        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0:0.00}s] > {1}", Time.time, line));
            try
            {
                Execute(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException
                || e is InvalidCastException || e is OverflowException)
            {
                Console.WriteLine("  bad command: " + e.Message);
            }
        }

        Console.WriteLine("=== end");
        PrintStatus(true);
        if (freshFolder != null && Directory.Exists(freshFolder))
            Directory.Delete(freshFolder, true);
        return 0;
    }

    private static void Execute(string[] words)
    {
        switch (words[0].ToLowerInvariant())
        {
            case "press":
                ButtonOf(words[1]).Press();
                break;
            case "release":
                ButtonOf(words[1]).Release();
                break;
            case "tap":
                ButtonOf(words[1]).Press();
                EngineLoop.Step(FrameTime);
                ButtonOf(words[1]).Release();
                EngineLoop.Step(FrameTime);
                break;
            case "hold":
                ButtonOf(words[1]).Press();
                EngineLoop.Run(Number(words[2]), FrameTime);
                ButtonOf(words[1]).Release();
                break;
            case "wait":
                EngineLoop.Run(Number(words[1]), FrameTime);
                break;
            case "pad":
                pad = Gamepad.Add(words[1], words.Length > 2 ? string.Join(" ", words, 2, words.Length - 2) : "");
                break;
            case "stick":
                Pad().leftStick.Set(new Vector2(Number(words[1]), Number(words[2])));
                break;
            case "mouse":
                Mouse.current.delta.Set(new Vector2(Number(words[1]), Number(words[2])));
                break;
            case "click":
                Click(words[1]);
                break;
            case "status":
                PrintStatus(false);
                break;
            case "show":
                Show(FindObject(words[1]));
                break;
            case "get":
                Get(FindObject(words[1]), words[2]);
                break;
            case "set":
                SetField(FindObject(words[1]), words[2], words[3]);
                break;
            case "call":
                string[] args = new string[words.Length - 3];
                Array.Copy(words, 3, args, 0, args.Length);
                Call(FindObject(words[1]), words[2], args);
                break;
            default:
                throw new ArgumentException("unknown command " + words[0]);
        }
    }

    /// <summary>A keyboard key by Key name, or a control of the gamepad as pad:CONTROL.</summary>
    private static ButtonControl ButtonOf(string name)
    {
        if (!name.StartsWith("pad:", StringComparison.OrdinalIgnoreCase))
            return Keyboard.current[(Key)Enum.Parse(typeof(Key), name, true)];

        string control = name.Substring(4);
        ButtonControl button = PadButton(Pad(), "", control) ?? PadButton(Pad().dpad, "dpad/", control);
        if (button == null)
            throw new ArgumentException("no gamepad control " + control);
        return button;
    }

    /// <summary>A button of the gamepad or its d-pad by property name (startButton) or control name (start).</summary>
    private static ButtonControl PadButton(object owner, string prefix, string control)
    {
        foreach (PropertyInfo property in owner.GetType().GetProperties())
        {
            ButtonControl button = property.GetValue(owner) as ButtonControl;
            if (button != null && (string.Equals(prefix + property.Name, control, StringComparison.OrdinalIgnoreCase)
                || string.Equals(prefix + button.name, control, StringComparison.OrdinalIgnoreCase)))
                return button;
        }
        return null;
    }

    private static Gamepad Pad()
    {
        if (pad == null)
            pad = Gamepad.Add("Gamepad");
        return pad;
    }

    private static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>Clicks as a player can: only a button that is shown and interactable.</summary>
    private static void Click(string name)
    {
        Button button;
        if (!RestaurantScene.Buttons.TryGetValue(name, out button) || button == null)
        {
            Console.WriteLine("  no button " + name);
            return;
        }
        if (!button.gameObject.activeInHierarchy || !button.interactable)
        {
            Console.WriteLine("  button " + name + " is not shown");
            return;
        }
        button.onClick.Invoke();
    }

    /// <summary>
    /// The scene object a name or Parent/Child path stands for: each part is a name, "(Clone)"
    /// optional, NAME#N the N-th match, else the first active match, else the first match.
    /// </summary>
    private static GameObject FindObject(string path)
    {
        List<GameObject> candidates = new List<GameObject>();
        foreach (Transform t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
        {
            if (t.parent == null)
                candidates.AddRange(Descendants(t.gameObject));
        }

        GameObject found = null;
        foreach (string part in path.Split('/'))
        {
            string[] nameAndIndex = part.Split('#');
            string spaced = nameAndIndex[0].Replace('_', ' ');
            List<GameObject> matches = candidates.FindAll(go => NameIs(go, nameAndIndex[0]) || NameIs(go, spaced));
            int index = nameAndIndex.Length > 1 ? int.Parse(nameAndIndex[1], CultureInfo.InvariantCulture) - 1 : -1;
            found = index >= 0 ? (index < matches.Count ? matches[index] : null)
                : matches.Find(go => go.activeInHierarchy) ?? matches.Find(go => true);
            if (found == null)
                throw new ArgumentException("no object " + path);
            candidates = Descendants(found);
            candidates.Remove(found);
        }
        return found;
    }

    private static bool NameIs(GameObject go, string name)
    {
        return go.name.Equals(name, StringComparison.OrdinalIgnoreCase)
            || go.name.Equals(name + "(Clone)", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The object and everything under it, inactive too, depth first.</summary>
    private static List<GameObject> Descendants(GameObject root)
    {
        List<GameObject> all = new List<GameObject>();
        foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            all.Add(t.gameObject);
        return all;
    }

    /// <summary>The object itself, then its components in order.</summary>
    private static List<object> Parts(GameObject go)
    {
        List<object> parts = new List<object> { go };
        foreach (Component component in go.GetComponentsInChildren<Component>(true))
        {
            if (component.gameObject == go)
                parts.Add(component);
        }
        return parts;
    }

    /// <summary>Active flag, position, rotation, components and children of a scene object.</summary>
    private static void Show(GameObject go)
    {
        Transform t = go.transform;
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0}: {1}, at {2}, rotation y {3:0.#}",
            go.name, go.activeInHierarchy ? "active" : go.activeSelf ? "active, parent inactive" : "inactive",
            t.position, t.eulerAngles.y));
        List<string> names = new List<string>();
        foreach (object part in Parts(go))
        {
            if (!(part is GameObject))
                names.Add(part.GetType().Name);
        }
        Console.WriteLine("  components: " + string.Join(", ", names));
        names.Clear();
        foreach (GameObject child in Descendants(go))
        {
            if (child.transform.parent == t)
                names.Add(child.name + (child.activeSelf ? "" : " (inactive)"));
        }
        Console.WriteLine("  children: " + (names.Count > 0 ? string.Join(", ", names) : "none"));
    }

    /// <summary>Prints a member path: the first part found on the object or its components.</summary>
    private static void Get(GameObject go, string path)
    {
        object owner;
        object value = Resolve(go, path, out owner);
        Console.WriteLine("  " + owner.GetType().Name + "." + path + " = " + Describe(value, 0));
    }

    /// <summary>The value of a member path (a.b.c), starting at the first part of the object that has its first member.</summary>
    private static object Resolve(GameObject go, string path, out object owner)
    {
        string[] names = path.Split('.');
        foreach (object part in Parts(go))
        {
            MemberInfo member = MemberOf(part.GetType(), names[0], false);
            if (member == null)
                continue;
            owner = part;
            object value = ValueOf(member, part);
            for (int i = 1; i < names.Length; i++)
            {
                MemberInfo next = value != null ? MemberOf(value.GetType(), names[i], false) : null;
                if (next == null)
                    throw new ArgumentException("no member " + names[i] + " on " + (value == null ? "null" : value.GetType().Name));
                value = ValueOf(next, value);
            }
            return value;
        }
        throw new ArgumentException(go.name + " has no member " + names[0]);
    }

    /// <summary>Sets a field, the value read as the field's type, on the first component that has it.</summary>
    private static void SetField(GameObject go, string fieldName, string text)
    {
        foreach (object part in Parts(go))
        {
            FieldInfo field = (FieldInfo)MemberOf(part.GetType(), fieldName, true);
            if (field == null)
                continue;
            object value = Parse(text, field.FieldType);
            field.SetValue(part, value);
            Console.WriteLine("  " + part.GetType().Name + "." + fieldName + " = " + Describe(value, 0));
            return;
        }
        throw new ArgumentException(go.name + " has no field " + fieldName);
    }

    /// <summary>
    /// Calls a public method of the first part that has one of that name taking as many arguments,
    /// each read as its parameter's type, and prints what it returns. A path a.b.Method calls it
    /// on the value that get would print for a.b.
    /// </summary>
    private static void Call(GameObject go, string methodName, string[] args)
    {
        List<object> targets = Parts(go);
        int dot = methodName.LastIndexOf('.');
        if (dot >= 0)
        {
            object owner;
            targets = new List<object> { Resolve(go, methodName.Substring(0, dot), out owner) };
            methodName = methodName.Substring(dot + 1);
        }
        foreach (object part in targets)
        {
            foreach (MethodInfo method in part.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (method.Name != methodName || parameters.Length != args.Length)
                    continue;
                object[] values = new object[args.Length];
                for (int i = 0; i < args.Length; i++)
                    values[i] = Parse(args[i], parameters[i].ParameterType);
                object result = method.Invoke(part, values);
                Console.WriteLine("  " + part.GetType().Name + "." + methodName + "(" + string.Join(", ", args) + ")"
                    + (method.ReturnType == typeof(void) ? " done" : " = " + Describe(result, 0)));
                return;
            }
        }
        throw new ArgumentException(go.name + " has no public method " + methodName + " taking " + args.Length + " arguments");
    }

    /// <summary>A typed value read from text: a number, bool, enum name, text, or a scene object by name.</summary>
    private static object Parse(string text, Type type)
    {
        if (type == typeof(GameObject))
            return FindObject(text);
        if (typeof(Component).IsAssignableFrom(type))
            return Parts(FindObject(text)).Find(part => type.IsInstanceOfType(part));
        return type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A field, or unless fieldsOnly a readable property or a method without parameters that
    /// returns something, public or private, static or not, of the type or a base.
    /// </summary>
    private static MemberInfo MemberOf(Type type, string name, bool fieldsOnly)
    {
        for (; type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, AnyMember);
            if (field != null)
                return field;
            if (fieldsOnly)
                continue;
            PropertyInfo property = type.GetProperty(name, AnyMember);
            if (property != null && property.CanRead && property.GetIndexParameters().Length == 0)
                return property;
            MethodInfo method = type.GetMethod(name, AnyMember, null, Type.EmptyTypes, null);
            if (method != null && method.ReturnType != typeof(void) && !method.ContainsGenericParameters)
                return method;
        }
        return null;
    }

    private static object ValueOf(MemberInfo member, object target)
    {
        if (member is FieldInfo)
            return ((FieldInfo)member).GetValue(target);
        if (member is PropertyInfo)
            return ((PropertyInfo)member).GetValue(target);
        return ((MethodInfo)member).Invoke(target, null);
    }

    /// <summary>
    /// A value as text: engine objects by name, collections by their items, plain data classes by
    /// their fields (one level deep), numbers in invariant culture.
    /// </summary>
    private static string Describe(object value, int depth)
    {
        UnityEngine.Object engineObject = value as UnityEngine.Object;
        if ((object)engineObject != null)
            return !engineObject ? "null (destroyed)"
                : engineObject.name.Length > 0 ? engineObject.name : "(" + value.GetType().Name + ")";
        if (value == null)
            return "null";
        if (value is string)
            return (string)value;
        if (value is IEnumerable)
        {
            List<string> items = new List<string>();
            foreach (object item in (IEnumerable)value)
                items.Add(Describe(item, depth + 1));
            return "[" + string.Join(", ", items) + "]";
        }
        if (value is IFormattable)
            return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
        Type type = value.GetType();
        if (depth > 1 || type.IsValueType || value.ToString() != type.ToString())
            return value.ToString();
        List<string> fields = new List<string>();
        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            fields.Add(field.Name + "=" + Describe(field.GetValue(value), depth + 1));
        return "{" + string.Join(", ", fields) + "}";
    }

    /// <summary>
    /// Money, day, mode, the player and what it carries, the placed furniture, then the texts on
    /// screen (all texts, hidden ones marked, when all is set).
    /// </summary>
    private static void PrintStatus(bool all)
    {
        string money = CurrencyManager.Instance != null ? CurrencyManager.Instance.CurrentMoney.ToString() : "-";
        string day = DayProgressManager.Instance != null ? DayProgressManager.Instance.CurrentDay.ToString() : "-";
        string mode = GameModeManager.Instance != null ? GameModeManager.Instance.CurrentMode.ToString() : "-";
        Console.WriteLine("  Money: " + money + " | Day: " + day + " | Mode: " + mode);

        GameObject player = RestaurantScene.Player;
        if (player != null)
        {
            Vector3 p = player.transform.position;
            Vector3 f = player.transform.forward;
            GameObject carried = player.GetComponent<PlayerCarryController>().CarriedObject;
            KitchenItemInstance item = carried != null ? carried.GetComponent<KitchenItemInstance>() : null;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "  Player: ({0:0.00}, {1:0.00}) facing ({2:0.00}, {3:0.00}), front cell {4}, carrying {5}",
                p.x, p.z, f.x, f.z, RestaurantScene.Grid.GetCellInFront(p, f),
                item != null && item.ItemData != null ? item.ItemData.itemName : "nothing"));
        }

        List<string> placed = new List<string>();
        foreach (PlaceableObject piece in UnityEngine.Object.FindObjectsByType<PlaceableObject>(FindObjectsSortMode.None))
        {
            if (!piece.gameObject.name.Contains("_RuntimePreview"))
                placed.Add(piece.itemId + " " + piece.gridPosition);
        }
        placed.Sort(StringComparer.Ordinal);
        Console.WriteLine("  Placed: " + string.Join(", ", placed));

        foreach (KeyValuePair<string, TMP_Text> entry in RestaurantScene.Texts)
        {
            TMP_Text text = entry.Value;
            if (text == null || string.IsNullOrEmpty(text.text))
                continue;
            bool shown = text.gameObject.activeInHierarchy;
            if (shown || all)
                Console.WriteLine("  " + entry.Key + (shown ? "" : " (hidden)") + ": " + text.text);
        }
    }
}
