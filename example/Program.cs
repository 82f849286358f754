using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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
/// move, E interact, Space place/use, I inventory):
///   press KEY            hold a key down
///   release KEY          let it go
///   tap KEY              press for one frame, then release
///   hold KEY SECONDS     press, play SECONDS, release
///   wait SECONDS         play SECONDS (60 frames a second)
///   stick X Y            move a gamepad's left stick (the gamepad is plugged in on first use)
///   click BUTTON         click a UI button by object name (when shown and interactable)
///   status               print money, day, mode, the player, placed furniture, shown texts
///   # text               comment
/// The game's log goes to standard output; the status is printed again at the end. Each run uses
/// a fresh save folder unless UNITY_PERSISTENT_DATA_PATH is set.
/// </summary>
public static class Program
{
    private const float FrameTime = 1f / 60f;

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
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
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
                KeyOf(words[1]).Press();
                break;
            case "release":
                KeyOf(words[1]).Release();
                break;
            case "tap":
                KeyOf(words[1]).Press();
                EngineLoop.Step(FrameTime);
                KeyOf(words[1]).Release();
                EngineLoop.Step(FrameTime);
                break;
            case "hold":
                KeyOf(words[1]).Press();
                EngineLoop.Run(Number(words[2]), FrameTime);
                KeyOf(words[1]).Release();
                break;
            case "wait":
                EngineLoop.Run(Number(words[1]), FrameTime);
                break;
            case "stick":
                Gamepad pad = Gamepad.all.Count > 0 ? Gamepad.all[0] : Gamepad.Add("Gamepad");
                pad.leftStick.Set(new Vector2(Number(words[1]), Number(words[2])));
                break;
            case "click":
                Click(words[1]);
                break;
            case "status":
                PrintStatus(false);
                break;
            default:
                throw new ArgumentException("unknown command " + words[0]);
        }
    }

    private static KeyControl KeyOf(string name)
    {
        return Keyboard.current[(Key)Enum.Parse(typeof(Key), name, true)];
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
