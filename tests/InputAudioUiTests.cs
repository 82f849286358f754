/*
 * Drives an InputReader asset, the GameInputManager's device detection, the AudioManager singleton
 * and several small UI components with simulated keyboard, mouse and gamepad input and stepped
 * engine frames. Each test then checks logged events, shown sprites, music source state, selection
 * or camera placement. Reader subscribes a string to every reader event, so one joined log can be
 * compared, and Take empties that log between phases. TapControl lets a frame pass after both the
 * press and the release, so each tap's two edges are processed before any check. Audio creates its
 * object inactive and activates it only after the serialized fields are set, so the component
 * wakes with them filled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The input maps of InputReader, the device icons, the audio manager and the small UI
/// parts (blink, default selection, camera framing, hold prompt fill).
/// </summary>
public class InputAudioUiTests : TestWorld
{
    // ----- InputReader with PlayerControls -----

    [Fact]
    public void MoveFollowsKeysAndStickAndUiTakesOverUntilThePreviousModeReturns()
    {
        // Every reader event lands here in order; each Take joins the entries and clears the list
        // for the next phase.
        List<string> log = new List<string>();
        InputReader reader = Reader(log);

        // W and D held together give the first value: 0.71 is 1/√2 ≈ 0.707 rounded by the 0.##
        // format, so the diagonal is expected to have length 1.
        Keyboard.current[Key.W].Press();
        Keyboard.current[Key.D].Press();
        Frames();
        // Releasing W leaves D alone and logs one Move(1,0); releasing D then logs the zero from
        // the cancel.
        Keyboard.current[Key.W].Release();
        Frames();
        Keyboard.current[Key.D].Release();
        Frames();
        // The half-down stick logs Move(0,-0.5) twice, as the keys did, and returning it to rest
        // logs Move(0,0).
        Gamepad pad = Gamepad.Add("XInputControllerWindows");
        pad.leftStick.Set(new Vector2(0f, -0.5f));
        Frames();
        pad.leftStick.Set(Vector2.zero);
        Frames();
        // Started and performed each pass the value on; the release passes zero.
        Assert.Equal("Move(0.71,0.71) Move(0.71,0.71) Move(1,0) Move(0,0) Move(0,-0.5) Move(0,-0.5) Move(0,0)", Take(log));

        // Holding interact when the UI takes over cancels it; the UI map then has only pause and back.
        Keyboard.current[Key.E].Press();
        // This frame lets started and performed fire before the mode changes, so InteractStarted
        // and Interact appear ahead of the cancel.
        Frames();
        reader.EnableUI();
        Frames();
        Keyboard.current[Key.E].Release();
        // W adds nothing here, Escape gives UIPause and the pad's east button gives UIBack.
        TapControl(Keyboard.current[Key.W]);
        TapControl(Keyboard.current[Key.Escape]);
        TapControl(pad.buttonEast);
        Assert.Equal("InteractStarted Interact InteractCanceled UIPause UIBack", Take(log));
        Assert.True(reader.UIModeActive);

        // Back in the player mode, X reaches NextItem and one Escape press raises both Pause and
        // Cancel.
        reader.EnablePreviousPlayerMode();
        TapControl(Keyboard.current[Key.X]);
        TapControl(Keyboard.current[Key.Escape]);
        Assert.Equal("NextItem Pause Cancel", Take(log));
        Assert.False(reader.UIModeActive);
    }

    /// <summary>
    /// Each row names a mode, a control and the exact log one tap gives there; an empty string
    /// means the control reaches no event in that mode. For example, Q drops only in Gameplay and R
    /// rotates only in BuildMode. The interact, inventory and shop rows log three events because
    /// the tap's press and release give started, performed and canceled.
    /// </summary>
    [Theory]
    [InlineData("BuildMode", "E", "InteractStarted Interact InteractCanceled")]
    [InlineData("BuildMode", "Space", "Place")]
    [InlineData("BuildMode", "mouse/leftButton", "Place")]
    [InlineData("BuildMode", "LeftShift", "Dash")]
    [InlineData("BuildMode", "I", "InventoryStarted Inventory InventoryCanceled")]
    [InlineData("BuildMode", "pad/leftTrigger", "InventoryStarted Inventory InventoryCanceled")]
    [InlineData("BuildMode", "B", "ShopStarted Shop ShopCanceled")]
    [InlineData("BuildMode", "X", "NextItem")]
    [InlineData("BuildMode", "pad/leftShoulder", "PreviousItem")]
    [InlineData("BuildMode", "R", "Rotate")]
    [InlineData("BuildMode", "pad/buttonNorth", "Rotate")]
    [InlineData("BuildMode", "Escape", "Pause Cancel")]
    [InlineData("BuildMode", "Q", "")]
    [InlineData("BuildMode", "Backspace", "")]
    [InlineData("Gameplay", "pad/buttonWest", "InteractStarted Interact InteractCanceled")]
    [InlineData("Gameplay", "pad/buttonSouth", "Place")]
    [InlineData("Gameplay", "Q", "Drop")]
    [InlineData("Gameplay", "pad/buttonNorth", "Drop")]
    [InlineData("Gameplay", "pad/buttonEast", "Dash")]
    [InlineData("Gameplay", "pad/startButton", "Pause Cancel")]
    [InlineData("Gameplay", "I", "")]
    [InlineData("Gameplay", "B", "")]
    [InlineData("Gameplay", "R", "")]
    [InlineData("Gameplay", "Z", "")]
    [InlineData("UI", "Escape", "UIPause")]
    [InlineData("UI", "Backspace", "UIBack")]
    [InlineData("UI", "E", "")]
    [InlineData("UI", "Space", "")]
    [InlineData("UI", "Q", "")]
    public void EachPressReachesItsEventOnlyInTheMapsThatHoldIt(string mode, string control, string expected)
    {
        List<string> log = new List<string>();
        InputReader reader = Reader(log);
        // For pad rows, Control plugs in a gamepad before any mode is entered if none is
        // connected.
        ButtonControl button = Control(control);

        // Each mode is entered from another, so a map left enabled would show as a second event.
        reader.EnableGameplay();
        reader.EnableBuildMode();
        // The mode under test is entered last, so the row is checked against that mode's map
        // alone.
        Enter(reader, mode);
        TapControl(button);

        Assert.Equal(expected, Take(log));
    }

    /// <summary>
    /// Rows cover both player modes, with and without every map disabled while the UI is up. The
    /// press table shows Q reaching Drop in Gameplay but nothing in BuildMode, so the logged event
    /// tells which map came back.
    /// </summary>
    [Theory]
    [InlineData("Gameplay", false, "Q", "Drop")]
    [InlineData("Gameplay", true, "Q", "Drop")]
    [InlineData("BuildMode", false, "X", "NextItem")]
    [InlineData("BuildMode", true, "X", "NextItem")]
    public void LeavingUiReturnsToTheLastPlayerMode(string lastMode, bool disableAllBetween, string key, string expected)
    {
        List<string> log = new List<string>();
        InputReader reader = Reader(log);
        // The other player mode is entered first, so LastPlayerInputMode has to move on to
        // lastMode rather than keep whatever it held.
        Enter(reader, lastMode == "Gameplay" ? "BuildMode" : "Gameplay");
        Enter(reader, lastMode);

        reader.EnableUI();
        if (disableAllBetween)
        {
            // With every map off, the Escape tap must log nothing; the final comparison holds only
            // the key's event, which checks that.
            reader.DisableAll();
            TapControl(Control("Escape"));
        }
        // The remembered player mode survives DisableAll and is restored here.
        reader.EnablePreviousPlayerMode();
        TapControl(Control(key));

        Assert.Equal(lastMode, reader.LastPlayerInputMode.ToString());
        Assert.Equal(expected, Take(log));
    }

    // ----- device icons -----

    [Fact]
    public void LastDeviceUsedSetsTheTypeOnceAndIconsFollowIt()
    {
        GameInputManager manager = InputManager();
        List<InputDeviceType> changes = new List<InputDeviceType>();
        // Every device change is recorded. The final assert expects four entries, so the starting
        // keyboard-and-mouse type raises none, and held input from one device over several frames
        // adds none.
        manager.OnInputDeviceChanged += changes.Add;
        GameObject iconObject = new GameObject("InteractIcon");
        Image icon = iconObject.AddComponent<Image>();
        // HoldPromptUI's image sits on a child named Icon; before any input, both icons show the
        // keyboard sprite.
        iconObject.AddComponent<InputIconUI>();
        GameObject promptObject = new GameObject("HoldPrompt");
        Image promptIcon = Child(promptObject, "Icon").AddComponent<Image>();
        promptObject.AddComponent<HoldPromptUI>();
        Assert.Equal("KeyE KeyE", Shown(icon, promptIcon));

        // Holding this pad's south button for three frames switches both icons to the
        // InputDeviceType.PlayStation sprite.
        Gamepad playStation = Gamepad.Add("DualSenseGamepadHID");
        playStation.buttonSouth.Press();
        Frames(3);
        playStation.buttonSouth.Release();
        Assert.Equal("Square Square", Shown(icon, promptIcon));

        // One key tap is enough to switch both icons back.
        Tap(Key.W);
        Assert.Equal("KeyE KeyE", Shown(icon, promptIcon));

        // The set has no Xbox sprite: both icons hide while a held stick keeps the pad in use.
        Gamepad xbox = Gamepad.Add("XInputControllerWindows");
        xbox.leftStick.Set(new Vector2(0f, 0.8f));
        Frames(3);
        Assert.Equal("hidden hidden", Shown(icon, promptIcon));

        // With the stick at rest, a mouse delta of 5 returns to keyboard and mouse; the threshold
        // test shows a delta of 3 already switching.
        xbox.leftStick.Set(Vector2.zero);
        Mouse.current.delta.Set(new Vector2(5f, 0f));
        Frames();
        Assert.Equal("KeyE KeyE", Shown(icon, promptIcon));
        Assert.Equal(new[] { InputDeviceType.PlayStation, InputDeviceType.KeyboardMouse, InputDeviceType.Xbox, InputDeviceType.KeyboardMouse }, changes);
    }

    /// <summary>
    /// A pad counts as InputDeviceType.PlayStation when its layout name, product string or
    /// manufacturer string matches one of the forms in the first three rows. The last row shows a
    /// pad of another family still reading as InputDeviceType.Xbox.
    /// </summary>
    [Theory]
    [InlineData("DualShock4GamepadHID", "", "", InputDeviceType.PlayStation)]
    [InlineData("Gamepad", "Wireless Controller", "", InputDeviceType.PlayStation)]
    [InlineData("Gamepad", "", "Sony Interactive Entertainment", InputDeviceType.PlayStation)]
    [InlineData("XInputControllerWindows", "Xbox Controller", "Microsoft", InputDeviceType.Xbox)]
    [InlineData("SwitchProControllerHID", "Pro Controller", "Nintendo", InputDeviceType.Xbox)]
    public void PadNamesPickPlayStationElseXbox(string name, string product, string manufacturer, InputDeviceType expected)
    {
        GameInputManager manager = InputManager();
        Gamepad pad = Gamepad.Add(name, product, manufacturer);

        TapControl(pad.buttonEast);

        Assert.Equal(expected, manager.CurrentDeviceType);
    }

    /// <summary>
    /// Rows pair just-below and at-threshold amounts: stick 0.4 against 0.5, mouse delta 2.5
    /// against 3, scroll 0.05 against 0.1. The last row presses a key and a pad button in the same
    /// frame.
    /// </summary>
    [Theory]
    [InlineData("stick", 0.4f, false)]
    [InlineData("stick", 0.5f, true)]
    [InlineData("mouse", 2.5f, false)]
    [InlineData("mouse", 3f, true)]
    [InlineData("scroll", 0.05f, false)]
    [InlineData("scroll", 0.1f, true)]
    [InlineData("key and pad", 0f, false)]
    public void SmallMovesLeaveTheDeviceAndThePadWinsAFrameShared(string input, float amount, bool switches)
    {
        GameInputManager manager = InputManager();
        Gamepad pad = Gamepad.Add("XInputControllerWindows");

        // The stick case starts from the keyboard-and-mouse default, so switching there means
        // becoming Xbox.
        if (input == "stick")
        {
            pad.leftStick.Set(new Vector2(amount, 0f));
            Frames();
            Assert.Equal(switches ? InputDeviceType.Xbox : InputDeviceType.KeyboardMouse, manager.CurrentDeviceType);
            return;
        }

        // The other cases first make the pad current, so switching there means going back to
        // keyboard and mouse.
        TapControl(pad.buttonSouth);
        if (input == "mouse")
            Mouse.current.delta.Set(new Vector2(amount, 0f));
        else if (input == "scroll")
            Mouse.current.scroll.Set(new Vector2(0f, -amount));
        else
        {
            // Key and button go down in the same frame; the expected Xbox result means the pad
            // wins the tie.
            Keyboard.current[Key.E].Press();
            pad.buttonWest.Press();
        }
        Frames();

        Assert.Equal(switches ? InputDeviceType.KeyboardMouse : InputDeviceType.Xbox, manager.CurrentDeviceType);
    }

    // ----- audio -----

    [Fact]
    public void SceneMusicSwitchesToRushAndBackAndAReloadKeepsOneManager()
    {
        // Two frames pass before the first check so the loaded scene's objects can run their
        // startup; 0.6 is the music volume when nothing has changed it.
        RestaurantScene.Register();
        SceneManager.LoadScene(RestaurantScene.GameplayScene);
        Frames(2);
        AudioManager audio = AudioManager.Instance;
        Assert.Equal("GameplayMusic playing at 0.6", Music(audio));

        // Opening the restaurant starts the 30 s day; rush music comes with the last 20 %.
        RestaurantScene.Buttons["OpenButton"].onClick.Invoke();
        // With a 30 s day, 80 % puts the switch at 24 s: 23 s is still before it, and 1.5 s more
        // crosses it.
        Seconds(23f);
        Assert.Equal("GameplayMusic playing at 0.6", Music(audio));
        Seconds(1.5f);
        Assert.Equal("RushMusic playing at 0.6", Music(audio));
        // Asking for rush music while it already plays leaves it playing at the same volume.
        audio.PlayGameplayRushMusic();
        Assert.Equal("RushMusic playing at 0.6", Music(audio));

        // The menu scene switches the same manager to the menu track.
        SceneManager.LoadScene(RestaurantScene.MenuScene);
        Frames();
        Assert.Equal("MenuMusic playing at 0.6", Music(audio));

        SceneManager.LoadScene(RestaurantScene.GameplayScene);
        Frames(2);
        // After reloading gameplay, the original instance is still Instance and exactly one
        // AudioManager exists, so any further manager the reload brings is gone.
        Assert.Same(audio, AudioManager.Instance);
        Assert.Single(UnityEngine.Object.FindObjectsByType<AudioManager>(FindObjectsSortMode.None));
        Assert.Equal("GameplayMusic playing at 0.6", Music(audio));
    }

    /// <summary>
    /// The first row is out of range on both sides, so 1.4 becomes 1 and −0.2 becomes 0; the second
    /// row is in range and kept as given.
    /// </summary>
    [Theory]
    [InlineData(1.4f, -0.2f, 1f, 0f)]
    [InlineData(0.25f, 0.5f, 0.25f, 0.5f)]
    public void VolumesAreClampedKeptAcrossRunsAndSetTheSounds(float music, float sfx, float expectedMusic, float expectedSfx)
    {
        AudioManager first = Audio("MenuMusic");
        first.SetMusicVolume(music);
        first.SetSfxVolume(sfx);

        // After Reset a new manager is created, and it reports the first one's volumes, so the
        // settings outlast the run.
        EngineLoop.Reset();
        AudioManager second = Audio("MenuMusic");
        second.PlayGameplayMusic();
        // The click is played on the SfxSource child as a one-shot, and that source carries the
        // effects volume.
        second.PlayButtonClick();

        Assert.Equal(expectedMusic, second.GetMusicVolume());
        Assert.Equal(expectedSfx, second.GetSfxVolume());
        // The invariant culture makes the volume print as 1, 0 or 0.25 regardless of locale.
        Assert.Equal("GameplayMusic playing at " + expectedMusic.ToString(CultureInfo.InvariantCulture), Music(second));
        AudioSource sfxSource = Source(second, "SfxSource");
        Assert.Equal("Click", sfxSource.OneShotsPlayed.Single().name);
        Assert.Equal(expectedSfx, sfxSource.volume);
    }

    [Fact]
    public void ASecondManagerHandsOnlyItsAssignedClipsAndGoes()
    {
        // The duplicate wakes only after its menu clip is set, so when it starts that field is
        // filled and its other clips are empty.
        AudioManager first = Audio("MenuMusic");
        GameObject duplicateObject = new GameObject("AudioManager (2)");
        duplicateObject.SetActive(false);
        AudioManager duplicate = duplicateObject.AddComponent<AudioManager>();
        RestaurantScene.Set(duplicate, "menuMusic", new AudioClip("NewMenuMusic"));
        duplicateObject.SetActive(true);
        // One frame later the duplicate object compares equal to null, Unity's report for a
        // destroyed object. The first manager has taken the duplicate's menu clip and kept its own
        // gameplay clip.
        Frames();

        Assert.Same(first, AudioManager.Instance);
        Assert.True(duplicateObject == null);
        first.PlayMenuMusic();
        Assert.Equal("NewMenuMusic playing at 0.6", Music(first));
        first.PlayGameplayMusic();
        Assert.Equal("GameplayMusic playing at 0.6", Music(first));
    }

    // ----- small UI parts -----

    [Fact]
    public void BlinkGoesFasterNearZeroAndStopsVisibleAboveTheThreshold()
    {
        GameObject iconObject = new GameObject("OrderIcon");
        Image image = iconObject.AddComponent<Image>();
        BlinkVisual blink = iconObject.AddComponent<BlinkVisual>();

        // Progress 0.25 lies near the threshold, 0 gives the fastest blink and 0.5 lies above it;
        // each count runs 180 frames.
        int nearThreshold = Toggles(blink, image, 0.25f);
        int atZero = Toggles(blink, image, 0f);
        int above = Toggles(blink, image, 0.5f);

        Assert.InRange(nearThreshold, 3, 7);
        Assert.InRange(atZero, 9, 14);
        // Above the threshold the blink stops with the image left enabled.
        Assert.Equal(0, above);
        Assert.True(image.enabled);
    }

    [Theory]
    [InlineData("", true)]
    [InlineData("not interactable", false)]
    [InlineData("hidden", false)]
    [InlineData("no event system", false)]
    public void DefaultSelectionComesAFrameAfterThePanelOpens(string variant, bool selects)
    {
        if (variant != "no event system")
            new GameObject("EventSystem").AddComponent<EventSystem>();
        GameObject panel = new GameObject("PausePanel");
        // The panel starts inactive so that activating it later is the opening the selection
        // reacts to; Set fills the private field before it is ever active.
        panel.SetActive(false);
        GameObject buttonObject = Child(panel, "ResumeButton");
        Button button = buttonObject.AddComponent<Button>();
        RestaurantScene.Set(panel.AddComponent<DefaultPanelSelection>(), "defaultSelectable", button);
        button.interactable = variant != "not interactable";
        buttonObject.SetActive(variant != "hidden");

        panel.SetActive(true);
        // Nothing is selected in the frame the panel opens; the ?. keeps this check valid for the
        // row without an EventSystem.
        Assert.Null(EventSystem.current?.currentSelectedGameObject);
        Frames();

        // Only an interactable, active button with an EventSystem present ends up selected after
        // the frame.
        Assert.Equal(selects ? buttonObject : null, EventSystem.current?.currentSelectedGameObject);
    }

    [Fact]
    public void OrderBubbleShownBeforeItsScriptFirstWakesStaysShown()
    {
        GameObject bubble = new GameObject("OrderBubble");
        // The component is added to an inactive object, so Show runs before the script has woken;
        // the root must still be active after that first wake.
        bubble.SetActive(false);
        GameObject root = new GameObject("Bubble");
        CustomerOrderBubbleUI ui = bubble.AddComponent<CustomerOrderBubbleUI>();
        RestaurantScene.Set(ui, "rootObject", root);

        ui.Show(ScriptableObject.CreateInstance<MenuItemData>());
        bubble.SetActive(true);

        Assert.True(root.activeSelf);
    }

    [Fact]
    public void CameraKeepsTargetsFramedPullingBackAsTheySpread()
    {
        // The two targets start 2 apart on x, so their center is (1,0,0).
        GameObject a = new GameObject("Player1");
        GameObject b = new GameObject("Player2");
        b.transform.position = new Vector3(2f, 0f, 0f);
        GameObject cameraObject = new GameObject("Main Camera");
        CameraFollowGroup follow = cameraObject.AddComponent<CameraFollowGroup>();
        follow.AddTarget(a.transform);
        follow.AddTarget(b.transform);

        // Each two-second wait lets the camera settle. The expected 13.6 and 18.4 both equal 12
        // plus 0.8 times the larger side of the targets' bounds: 2, then 8 for the 4 by 8 box. At
        // 30 apart that sum would be 36, and 22 is where it stops.
        Seconds(2f);
        AssertFramed(cameraObject.transform, new Vector3(1f, 0f, 0f), 13.6f);
        b.transform.position = new Vector3(4f, 0f, 8f);
        Seconds(2f);
        AssertFramed(cameraObject.transform, new Vector3(2f, 0f, 4f), 18.4f);
        b.transform.position = new Vector3(30f, 0f, 0f);
        Seconds(2f);
        AssertFramed(cameraObject.transform, new Vector3(15f, 0f, 0f), 22f);

        // A destroyed target is dropped; the camera closes in on the one left, but not nearer than the minimum.
        UnityEngine.Object.Destroy(b);
        Seconds(2f);
        AssertFramed(cameraObject.transform, Vector3.zero, 12f);
        // With one target the distance falls to 12, the base alone; lowering the base to 5 gives
        // 10, the minimum.
        RestaurantScene.Set(follow, "baseDistance", 5f);
        Seconds(2f);
        AssertFramed(cameraObject.transform, Vector3.zero, 10f);
    }

    [Fact]
    public void HoldPromptFillsWithProgressWhileInteractIsHeldAtTheEntrance()
    {
        // The full gameplay scene provides the EntranceServiceTrigger and its prompt's Fill image.
        RestaurantScene.Register();
        SceneManager.LoadScene(RestaurantScene.GameplayScene);
        Frames();
        Image fill = UnityEngine.Object.FindFirstObjectByType<EntranceServiceTrigger>()
            .GetComponentsInChildren<Image>(true).First(image => image.name == "Fill");

        // The test relies on walking right for 1.7 s to bring the player to the entrance before E
        // is held.
        Hold(Key.D, 1.7f);
        Keyboard.current[Key.E].Press();
        Seconds(0.25f);
        // Readings near a quarter and a half after 0.25 s and 0.5 s point to a one-second hold.
        float quarter = fill.fillAmount;
        Seconds(0.25f);
        float half = fill.fillAmount;
        Keyboard.current[Key.E].Release();
        Frames();

        Assert.InRange(quarter, 0.2f, 0.3f);
        Assert.InRange(half, 0.45f, 0.55f);
        // Releasing E puts the fill back to 0 within one frame.
        Assert.Equal(0f, fill.fillAmount);
    }

    // ----- helpers -----

    /// <summary>An input reader asset whose every event is written to the log.</summary>
    private static InputReader Reader(List<string> log)
    {
        InputReader reader = ScriptableObject.CreateInstance<InputReader>();
        // Moves are formatted with the invariant culture and at most two decimals, which the 0.71
        // strings depend on.
        reader.MoveEvent += v => log.Add(string.Format(CultureInfo.InvariantCulture, "Move({0:0.##},{1:0.##})", v.x, v.y));
        reader.InteractStartedEvent += () => log.Add("InteractStarted");
        reader.InteractEvent += () => log.Add("Interact");
        reader.InteractCanceledEvent += () => log.Add("InteractCanceled");
        reader.PlaceEvent += () => log.Add("Place");
        reader.DropEvent += () => log.Add("Drop");
        reader.DashEvent += () => log.Add("Dash");
        reader.InventoryStartedEvent += () => log.Add("InventoryStarted");
        reader.InventoryEvent += () => log.Add("Inventory");
        reader.InventoryCanceledEvent += () => log.Add("InventoryCanceled");
        reader.ShopStartedEvent += () => log.Add("ShopStarted");
        reader.ShopEvent += () => log.Add("Shop");
        reader.ShopCanceledEvent += () => log.Add("ShopCanceled");
        reader.NextItemEvent += () => log.Add("NextItem");
        reader.PreviousItemEvent += () => log.Add("PreviousItem");
        reader.RotateEvent += () => log.Add("Rotate");
        reader.PauseEvent += () => log.Add("Pause");
        reader.CancelEvent += () => log.Add("Cancel");
        reader.UIPauseEvent += () => log.Add("UIPause");
        reader.UIBackEvent += () => log.Add("UIBack");
        return reader;
    }

    /// <summary>
    /// Any name other than Gameplay or UI enters BuildMode.
    /// </summary>
    private static void Enter(InputReader reader, string mode)
    {
        if (mode == "Gameplay")
            reader.EnableGameplay();
        else if (mode == "UI")
            reader.EnableUI();
        else
            reader.EnableBuildMode();
    }

    private static string Take(List<string> log)
    {
        string text = string.Join(" ", log);
        log.Clear();
        return text;
    }

    /// <summary>A key by name, "mouse/NAME" or "pad/NAME" (an Xbox pad is plugged in when none is).</summary>
    private static ButtonControl Control(string name)
    {
        // The mouse/ and pad/ forms are looked up by reflection as properties of Mouse or Gamepad;
        // Substring skips the 6- or 4-character prefix. A wrong name makes GetProperty return
        // null, and the GetValue call then throws.
        if (name.StartsWith("mouse/"))
            return (ButtonControl)typeof(Mouse).GetProperty(name.Substring(6)).GetValue(Mouse.current);
        if (!name.StartsWith("pad/"))
            return Keyboard.current[(Key)Enum.Parse(typeof(Key), name)];
        // Reusing the first connected pad keeps a row's control on the pad already in use.
        Gamepad pad = Gamepad.all.Count > 0 ? Gamepad.all[0] : Gamepad.Add("XInputControllerWindows");
        return (ButtonControl)typeof(Gamepad).GetProperty(name.Substring(4)).GetValue(pad);
    }

    private static void TapControl(ButtonControl button)
    {
        button.Press();
        Frames();
        button.Release();
        Frames();
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>The input manager with a hold-interact icon for keyboard and PlayStation, none for Xbox.</summary>
    private static GameInputManager InputManager()
    {
        InputIconEntry entry = new InputIconEntry();
        RestaurantScene.Set(entry, "actionType", InputActionIconType.HoldInteract);
        RestaurantScene.Set(entry, "keyboardMouseIcon", new Sprite("KeyE"));
        RestaurantScene.Set(entry, "playStationIcon", new Sprite("Square"));
        InputIconSet set = ScriptableObject.CreateInstance<InputIconSet>();
        RestaurantScene.Set(set, "icons", new[] { entry });
        GameInputManager manager = new GameObject("GameInputManager").AddComponent<GameInputManager>();
        RestaurantScene.Set(manager, "inputIconSet", set);
        return manager;
    }

    private static string Shown(params Image[] images)
    {
        // Each image reads as hidden when disabled, as its sprite's name, or as blank when it has
        // no sprite.
        return string.Join(" ", images.Select(image => !image.enabled ? "hidden" : image.sprite != null ? image.sprite.name : "blank"));
    }

    /// <summary>A manager with every clip, as a scene holds it.</summary>
    private static AudioManager Audio(string menuClip)
    {
        // The object stays inactive until every clip is set, so the manager wakes with all four
        // fields filled.
        GameObject go = new GameObject("AudioManager");
        go.SetActive(false);
        AudioManager audio = go.AddComponent<AudioManager>();
        RestaurantScene.Set(audio, "menuMusic", new AudioClip(menuClip));
        RestaurantScene.Set(audio, "gameplayMusic", new AudioClip("GameplayMusic"));
        RestaurantScene.Set(audio, "gameplayRushMusic", new AudioClip("RushMusic"));
        RestaurantScene.Set(audio, "buttonClickSound", new AudioClip("Click"));
        go.SetActive(true);
        return audio;
    }

    private static AudioSource Source(AudioManager audio, string name)
    {
        // Single also searches inactive children and throws unless exactly one source has the
        // name.
        return audio.GetComponentsInChildren<AudioSource>(true).Single(source => source.name == name);
    }

    private static string Music(AudioManager audio)
    {
        AudioSource music = Source(audio, "MusicSource");
        return string.Format(CultureInfo.InvariantCulture, "{0} {1} at {2}",
            music.clip != null ? music.clip.name : "none", music.isPlaying ? "playing" : "stopped", music.volume);
    }

    /// <summary>Counts how often the image shows or hides over three seconds at this progress.</summary>
    private static int Toggles(BlinkVisual blink, Image image, float progress)
    {
        // The progress is set once, and the loop then counts changes of image.enabled across 180
        // frames.
        blink.UpdateBlink(progress);
        bool shown = image.enabled;
        int toggles = 0;
        for (int i = 0; i < 180; i++)
        {
            Frames();
            if (image.enabled != shown)
            {
                shown = image.enabled;
                toggles++;
            }
        }
        return toggles;
    }

    /// <summary>The camera looks at the center from the given distance along its fixed forward.</summary>
    private static void AssertFramed(Transform camera, Vector3 center, float distance)
    {
        // Quaternion.Euler(50,0,0) tilts forward 50° downward, so the expected point lies distance
        // units back and up from the center along that line; 0.05 is the allowed error.
        Vector3 expected = center - Quaternion.Euler(50f, 0f, 0f) * Vector3.forward * distance;
        Assert.True((camera.position - expected).magnitude < 0.05f,
            "camera at " + camera.position + ", expected " + expected);
    }
}
