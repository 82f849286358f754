/*
 * Plays the service kitchen through a restaurant scene that the constructor builds and opens, then
 * checks positions, carried items, station contents, prompts and money. Face moves the player onto
 * the cell beside a target and turns it to face the target, and a frame passes so the interactor
 * can take the new target. TakeFromCrate and Place build on Face and taps, so a test that places
 * something is left facing the holder. Held, TapShown and HoldShown read the player's
 * PlayerCarryController and prompt objects, and IdOf turns any item object into its data id or
 * null.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The service kitchen, played in the example's restaurant scene opened for service:
/// movement and dash, carrying, the interactor's tap (Space) and hold (E) actions, and the kitchen
/// stations. Items reach the player's hands the way a player gets them: bought at the crate (whose
/// product a test may swap) and moved with Space.
/// </summary>
public class KitchenTests : TestWorld
{
    /// <summary>
    /// xUnit creates a new instance for each test, so these fields and the scene built in the
    /// constructor belong to a single test.
    /// </summary>
    private readonly GameObject player;
    private readonly PlayerCarryController carry;

    public KitchenTests()
    {
        // One frame lets the built scene wake before OpenButton starts service, and the next lets
        // the opened state take effect.
        RestaurantScene.Build();
        Frames();
        RestaurantScene.Buttons["OpenButton"].onClick.Invoke();
        Frames();
        player = RestaurantScene.Player;
        carry = player.GetComponent<PlayerCarryController>();
    }

    // Movement and dash.
    [Fact]
    public void MoveKeysDriveAndTurnThePlayer_DashBurstsForwardThenCoolsDown()
    {
        PlayerMovement movement = player.GetComponent<PlayerMovement>();
        AudioClip walkClip = new AudioClip("Walk");
        AudioClip dashClip = new AudioClip("Dash");
        GameObject dust = new GameObject("DashDust");
        dust.transform.SetParent(player.transform, false);
        ParticleSystem dustSystem = dust.AddComponent<ParticleSystem>();
        // Test clips and a test dust root replace the serialized ones, so the assertions can
        // compare them by reference.
        RestaurantScene.Set(movement, "walkLoopSound", walkClip);
        RestaurantScene.Set(movement, "dashSound", dashClip);
        RestaurantScene.Set(movement, "dashDustRoot", dust);
        RestaurantScene.Set(movement, "dashDustParticleSystems", null); // the scene's own dust, cached on Awake
        AudioSource[] sources = player.GetComponentsInChildren<AudioSource>(true);
        float startX = player.transform.position.x;

        // Half a second of D moves the player 2.2 to 2.6 units, about 4.4 to 5.2 per second, and
        // turns it to face +x.
        Keyboard.current[Key.D].Press();
        Seconds(0.5f);
        Assert.InRange(player.transform.position.x - startX, 2.2f, 2.6f);
        Assert.True(player.transform.forward.x > 0.95f);
        Assert.Contains(sources, s => s.isPlaying && s.clip == walkClip);
        Keyboard.current[Key.D].Release();
        // Three frames after release every player source must be silent, so the walk loop stops
        // once movement ends.
        Frames(3);
        Assert.DoesNotContain(sources, s => s.isPlaying);

        float stoppedX = player.transform.position.x;
        // The dash starts the dust and plays its clip as a one-shot at once; 0.3 s later the dust
        // has stopped and the dash has covered 2.5 to 3.3 units.
        Tap(Key.LeftShift);
        Assert.True(dustSystem.isPlaying);
        Assert.Contains(sources, s => s.OneShotsPlayed.Contains(dashClip));
        Seconds(0.3f);
        Assert.False(dustSystem.isPlaying);
        float dashedX = player.transform.position.x;
        Assert.InRange(dashedX - stoppedX, 2.5f, 3.3f);

        // A dash tapped right after is refused: 0.2 s later the position is unchanged to three
        // decimals.
        Tap(Key.LeftShift);
        Seconds(0.2f);
        Assert.Equal(dashedX, player.transform.position.x, 3);

        // After 0.3 s more the cooldown is over and a new dash again passes 2.5 units.
        Seconds(0.3f);
        Tap(Key.LeftShift);
        Seconds(0.3f);
        Assert.True(player.transform.position.x > dashedX + 2.5f);
    }

    [Fact]
    public void DashCutShortByDeactivatingThePlayer_LeavesItFreeToWalkAndDashAgain()
    {
        // The dash is cut off by deactivation. After a second, walking must run at normal speed
        // (0.4 s gives 1.6 to 2.4 units) and a new dash must work, so no dash state is left
        // behind.
        Tap(Key.LeftShift);
        player.SetActive(false);
        Frames();
        player.SetActive(true);
        Seconds(1f);

        float startX = player.transform.position.x;
        Hold(Key.D, 0.4f);
        Assert.InRange(player.transform.position.x - startX, 1.6f, 2.4f);

        float walkedX = player.transform.position.x;
        Tap(Key.LeftShift);
        Seconds(0.3f);
        Assert.True(player.transform.position.x > walkedX + 2.5f);
    }

    // Carrying, the origin remembered on pickup and used at the day's end.
    [Theory]
    [InlineData("stove", false)]
    [InlineData("board", true)]
    [InlineData("counter", false)]
    public void ToolTakenFromAHolder_SitsAtTheHoldPoint_AndGoesBackThereAtDayEnd(string holderName, bool dirty)
    {
        // A kept tool that the shop does not sell: it stays a kitchen item ("pan" is a shop piece).
        KitchenItemData pot = NewItem("pot", KitchenGameplaySupportType.Counter, KitchenGameplaySupportType.Stove);
        // In the dirty row the placed item is dirty_pot, whose trash result is pot; the day-end
        // check still expects pot, so the return brings back the trash result.
        KitchenItemData item = pot;
        if (dirty)
        {
            item = NewItem("dirty_pot", KitchenGameplaySupportType.Counter, KitchenGameplaySupportType.Stove);
            item.trashResultItem = pot;
        }
        // The hold offset goes on whichever item is carried, and the carry check compares against
        // it within 1e-4.
        item.holdLocalPosition = new Vector3(0f, 0.2f, 0.3f);
        Component holder = Holder(holderName);
        Place(item, holder);
        GameObject tool = HeldOn(holder);
        // The resting offset on the holder is recorded now, so the day-end return can be checked
        // against it.
        Vector3 restingLocal = tool.transform.localPosition;

        // Place left the player facing the holder, so Space picks the tool up.
        Tap(Key.Space);

        Assert.Same(tool, carry.CarriedObject);
        Assert.Equal("HoldPoint", tool.transform.parent.name);
        Assert.True((tool.transform.localPosition - item.holdLocalPosition).magnitude < 1e-4f);
        Assert.True(carry.HasCarryOrigin);

        // ContinueButton ends the day; a frame later the tool must be out of the hands and back on
        // the same holder at its resting offset.
        RestaurantScene.Buttons["ContinueButton"].onClick.Invoke();
        Frames();

        Assert.False(carry.IsCarrying);
        GameObject back = HeldOn(holder);
        Assert.Equal("pot", IdOf(back));
        Assert.Same(holder.transform, back.transform.parent);
        Assert.True((back.transform.localPosition - restingLocal).magnitude < 1e-4f);
    }

    // A whole service round through the interactor's taps and holds, each with its prompt.
    [Fact]
    public void ServiceRound_EachTapAndHoldDoesWhatItsPromptShows()
    {
        TableStation table = UnityEngine.Object.FindFirstObjectByType<TableStation>();
        SinkStation sink = UnityEngine.Object.FindFirstObjectByType<SinkStation>();
        DishRackStation rack = UnityEngine.Object.FindFirstObjectByType<DishRackStation>();
        CuttingStation board = UnityEngine.Object.FindFirstObjectByType<CuttingStation>();

        Face(table);
        // Waits up to 10 s for a table whose order can be taken; Space then takes the order.
        WaitUntil(table.CanTakeOrder, 10f);
        Assert.True(TapShown);
        Tap(Key.Space);
        Assert.False(table.CanTakeOrder());

        // The lettuce goes onto the board, 1.6 s of E cuts it, and Space picks up the chopped
        // result.
        Place(Data("lettuce"), board);
        Assert.True(HoldShown);
        Hold(Key.E, 1.6f);
        Tap(Key.Space);
        Assert.Equal("chopped_lettuce", Held);

        // Space at the table leaves the chopped lettuce in hand; only the plated salad below is
        // accepted.
        Face(table);
        Tap(Key.Space);
        Assert.Equal("chopped_lettuce", Held);

        // The rack plates the held chopped lettuce onto one of its dishes, giving salad.
        Face(rack);
        Assert.True(TapShown);
        Tap(Key.Space);
        Assert.Equal("salad", Held);

        Face(table);
        Assert.True(TapShown);
        Tap(Key.Space);
        Assert.False(carry.IsCarrying);
        // Money starts at 100 and the lettuce cost 10 (see the crate test), so 150 means the salad
        // paid 60.
        Assert.Equal(150, CurrencyManager.Instance.CurrentMoney);

        // Within 20 s the table holds dirty dishes, and one tap takes one of them.
        WaitUntil(() => table.HasDirtyDishes, 20f);
        Assert.True(TapShown);
        Tap(Key.Space);
        Assert.Equal("dirty_dish", Held);

        // The sink takes the dish with a tap, and a 1.1 s hold washes it into the empty hands.
        Face(sink);
        Assert.True(TapShown);
        Tap(Key.Space);
        Assert.False(carry.IsCarrying);
        Assert.True(HoldShown);
        Hold(Key.E, 1.1f);
        Assert.Equal("dish", Held);
    }

    [Fact]
    public void RefusedServe_GivesTheItemBackWithTheOriginItWasTakenFrom()
    {
        TableStation table = UnityEngine.Object.FindFirstObjectByType<TableStation>();
        Component holder = Holder("counter");
        // The lettuce is placed on a counter and then taken back, so the carry remembers that
        // counter as its origin.
        Place(Data("lettuce"), holder);
        Tap(Key.Space);
        Face(table);
        // The table waits for a dish; offering it lettuce is refused, and the item stays in hand.
        WaitUntil(table.CanServeDish, 10f);

        Tap(Key.Space);

        GameObject lettuce = carry.CarriedObject;
        Assert.Equal("lettuce", Held);
        // The return succeeds and puts the same object back on the counter it came from.
        Assert.True(carry.TryReturnCarriedObjectToLastOrigin());
        Assert.Same(lettuce, HeldOn(holder));
    }

    [Theory]
    [InlineData(true, false, true)]
    [InlineData(false, false, false)]
    [InlineData(true, true, false)]
    public void WallBetweenPlayerAndCell_BlocksEveryActionOnlyWhenASolidInteractionBlocker(bool hasBlocker, bool isTrigger, bool blocked)
    {
        CuttingStation board = UnityEngine.Object.FindFirstObjectByType<CuttingStation>();
        Place(Data("lettuce"), board);
        GameObject wall = new GameObject("Wall");
        // Face puts the player east of the board, facing west, so a wall half a cell west of the
        // player stands between them.
        wall.transform.position = player.transform.position + new Vector3(-0.5f, 0f, 0f);
        BoxCollider box = wall.AddComponent<BoxCollider>();
        // A box 0.1 wide and 2 tall, centered 1 up, crosses the line from player to board.
        box.center = new Vector3(0f, 1f, 0f);
        box.size = new Vector3(0.1f, 2f, 1f);
        box.isTrigger = isTrigger;
        // Only a non-trigger collider that also has an InteractionBlocker blocks; neither the
        // missing blocker nor a trigger collider does.
        if (hasBlocker)
            wall.AddComponent<InteractionBlocker>();
        Frames();

        // When blocked, the hold prompt is hidden, the hold leaves the lettuce uncut and the tap
        // picks nothing up; otherwise the lettuce is cut and carried.
        Assert.Equal(!blocked, HoldShown);
        Hold(Key.E, 1.6f);
        Assert.Equal(blocked ? "lettuce" : "chopped_lettuce", IdOf(board.CurrentObject));
        Tap(Key.Space);
        Assert.Equal(blocked ? null : "chopped_lettuce", Held);
    }

    /// <summary>
    /// The held item meets an item on each kind of holder: plating is tried before combining, takes
    /// both items and leaves its hand result; combining leaves its result on the holder.
    /// </summary>
    [Theory]
    [InlineData("stove", true)]
    [InlineData("board", true)]
    [InlineData("counter", true)]
    [InlineData("stove", false)]
    [InlineData("board", false)]
    [InlineData("counter", false)]
    public void HeldItemOnAnItemOnAHolder_PlatesBeforeItCombines(string holderName, bool withPlating)
    {
        // Sauce, patty and their combination may rest on counters and stoves; plated_patty keeps
        // its default supports.
        KitchenItemData sauce = NewItem("sauce", KitchenGameplaySupportType.Counter, KitchenGameplaySupportType.Stove);
        KitchenItemData patty = NewItem("patty", KitchenGameplaySupportType.Counter, KitchenGameplaySupportType.Stove);
        KitchenItemData combined = NewItem("saucy_patty", KitchenGameplaySupportType.Counter, KitchenGameplaySupportType.Stove);
        KitchenItemData plated = NewItem("plated_patty");
        // Combining turns patty plus sauce into saucy_patty. The plating recipe, added only with
        // withPlating, needs sauce in hand and patty on the holder and yields plated_patty in
        // hand.
        KitchenCombinationRecipeData combination = ScriptableObject.CreateInstance<KitchenCombinationRecipeData>();
        combination.inputA = patty;
        combination.inputB = sauce;
        combination.result = combined;
        KitchenCombinationDatabase combinations = ScriptableObject.CreateInstance<KitchenCombinationDatabase>();
        combinations.recipes.Add(combination);
        PlatingRecipeDatabase platings = ScriptableObject.CreateInstance<PlatingRecipeDatabase>();
        if (withPlating)
        {
            PlatingRecipeData plating = ScriptableObject.CreateInstance<PlatingRecipeData>();
            plating.requiredHandItem = sauce;
            plating.requiredSupportItem = patty;
            plating.resultHandItem = plated;
            platings.recipes.Add(plating);
        }
        PlayerObserverInteractor interactor = player.GetComponent<PlayerObserverInteractor>();
        // Both databases replace the interactor's own, so only these recipes apply.
        RestaurantScene.Set(interactor, "combinationDatabase", combinations);
        RestaurantScene.Set(interactor, "platingRecipeDatabase", platings);
        Component holder = Holder(holderName);
        Place(patty, holder);
        // The patty is placed first; then sauce is bought, and the player turns back to the
        // holder.
        TakeFromCrate(sauce);
        Face(holder);

        Assert.True(TapShown);
        // One tap decides between the two recipe kinds.
        Tap(Key.Space);

        Assert.Equal(withPlating ? "plated_patty" : null, Held);
        Assert.Equal(withPlating ? null : "saucy_patty", IdOf(HeldOn(holder)));
    }

    // Ingredient station.
    [Fact]
    public void Crate_ChargesForAnIngredient_RefundsItsReturn_AndTurnsAHeldItemIntoItsRecipeResult()
    {
        // washed_lettuce only appears as the result of the held-item recipe added later.
        KitchenItemData washed = NewItem("washed_lettuce");
        IngredientStation crate = Crate();
        Face(crate);
        Assert.True(TapShown);

        // Buying costs 10 (100 to 90); tapping again with the lettuce returns it and refunds the
        // 10.
        Tap(Key.Space);
        Assert.Equal("lettuce", Held);
        Assert.Equal(90, CurrencyManager.Instance.CurrentMoney);
        Tap(Key.Space);
        Assert.False(carry.IsCarrying);
        Assert.Equal(100, CurrencyManager.Instance.CurrentMoney);

        // HeldItemRecipe is a private nested type, so it is created by reflection with nonPublic
        // set to true, and its two public fields are set by name.
        Type recipeType = typeof(IngredientStation).GetNestedType("HeldItemRecipe", BindingFlags.NonPublic);
        object recipe = Activator.CreateInstance(recipeType, true);
        recipeType.GetField("inputItem").SetValue(recipe, Data("lettuce"));
        recipeType.GetField("resultItem").SetValue(recipe, washed);
        RestaurantScene.Set(crate, "heldItemRecipes", new[] { recipe });
        // The first tap buys lettuce for 10; the second turns the held lettuce into washed_lettuce
        // with no refund, leaving 90.
        Tap(Key.Space);
        Tap(Key.Space);
        Assert.Equal("washed_lettuce", Held);
        Assert.Equal(90, CurrencyManager.Instance.CurrentMoney);

        // While washed_lettuce is held, the crate does nothing: no prompt, same item, same money.
        Tap(Key.Space);
        Assert.Equal("washed_lettuce", Held);
        Assert.False(TapShown);
        Assert.Equal(90, CurrencyManager.Instance.CurrentMoney);
    }

    [Fact]
    public void Crate_GivesNothingWithoutTheMoney()
    {
        // Spending 95 of 100 leaves 5, less than the 10 a lettuce costs, so the tap gives nothing
        // and charges nothing.
        CurrencyManager.Instance.Spend(95);
        Face(Crate());

        Tap(Key.Space);

        Assert.False(carry.IsCarrying);
        Assert.Equal(5, CurrencyManager.Instance.CurrentMoney);
    }

    // Stove.
    [Theory]
    [InlineData(StoveRecipeVisualMode.ProgressBar)]
    [InlineData(StoveRecipeVisualMode.WarningOnly)]
    public void Stove_CooksItsItemOverTheRecipeTime_WithBarOrWarningSoundAndParticles(StoveRecipeVisualMode mode)
    {
        StoveCookingStation stove = UnityEngine.Object.FindFirstObjectByType<StoveCookingStation>();
        KitchenGameplaySupport support = stove.GetComponent<KitchenGameplaySupport>();
        // StoveRecipe installs a 2 s patty recipe with the given visual mode.
        StoveCookingRecipeData recipe = StoveRecipe(stove, mode);
        // The warning object starts hidden, so only the cooking can show it.
        GameObject warning = new GameObject("Warning");
        warning.transform.SetParent(stove.transform, false);
        warning.SetActive(false);
        RestaurantScene.Set(stove, "warningVisual", warning);
        WorldProgressBar bar = stove.GetComponentInChildren<WorldProgressBar>(true);
        Image fill = bar.GetComponentInChildren<Image>(true);
        // The stove's looping AudioSource is the one expected to carry the recipe's sound.
        AudioSource loop = Array.Find(stove.GetComponentsInChildren<AudioSource>(true), s => s.loop);
        bool barMode = mode == StoveRecipeVisualMode.ProgressBar;

        // After 1 s of the 2 s recipe, the bar (when used) reads about half.
        Place(recipe.inputItem, support);
        Seconds(1f);

        Assert.Equal(barMode, bar.gameObject.activeSelf);
        Assert.Equal(!barMode, warning.activeSelf);
        if (barMode)
            Assert.InRange(fill.fillAmount, 0.4f, 0.6f);
        Assert.True(loop.isPlaying);
        Assert.Same(recipe.cookingLoopSound, loop.clip);
        // Bar mode plays the frying particles and warning mode the smoke ones; each is an instance
        // of a recipe prefab, hence the (Clone) name.
        Assert.Equal(barMode ? "Frying(Clone)" : "Smoke(Clone)",
            Array.Find(stove.GetComponentsInChildren<ParticleSystem>(true), p => p.isPlaying).name);

        // Another 1.1 s makes 2.1 s, past the 2 s cooking time: the item becomes cooked_patty, and
        // bar, warning, sound and particles all stop.
        Seconds(1.1f);

        Assert.Equal("cooked_patty", IdOf(support.CurrentObject));
        Assert.False(bar.gameObject.activeSelf);
        Assert.False(warning.activeSelf);
        Assert.False(loop.isPlaying);
        Assert.DoesNotContain(stove.GetComponentsInChildren<ParticleSystem>(true), p => p.isPlaying);
    }

    [Fact]
    public void Stove_KeepsCookingTimeOnTheItem_WhenItIsTakenOffAndPutBack()
    {
        StoveCookingStation stove = UnityEngine.Object.FindFirstObjectByType<StoveCookingStation>();
        KitchenGameplaySupport support = stove.GetComponent<KitchenGameplaySupport>();
        StoveCookingRecipeData recipe = StoveRecipe(stove, StoveRecipeVisualMode.ProgressBar);
        Place(recipe.inputItem, support);
        // The patty spends 1.2 s on the stove, 1 s in hand and 0.9 s back on the stove. Only the
        // 2.1 s on the stove can finish it, so the item must keep its cooking time across the
        // pickup.
        Seconds(1.2f);

        // Tap takes the patty off, and it is still raw after a second in hand.
        Tap(Key.Space);
        Seconds(1f);
        Assert.Equal("patty", Held);
        Tap(Key.Space);
        Seconds(0.9f);

        Assert.Equal("cooked_patty", IdOf(support.CurrentObject));
    }

    // Cutting board.
    [Fact]
    public void HoldingInteractWithEmptyHands_CutsTheBoardItemIntoItsResult()
    {
        CuttingStation board = UnityEngine.Object.FindFirstObjectByType<CuttingStation>();
        // The Fill image under the player's HoldPrompt shows the cutting progress.
        HoldPromptUI prompt = HoldPrompt;
        Image fill = Array.Find(prompt.GetComponentsInChildren<Image>(true), i => i.name == "Fill");
        Place(Data("lettuce"), board);
        // With lettuce on the board and empty hands, only the hold prompt shows.
        Assert.True(HoldShown);
        Assert.False(TapShown);

        Keyboard.current[Key.E].Press();
        // Half after 0.75 s points to a 1.5 s cut; 0.8 s more makes 1.55 s and finishes it.
        Seconds(0.75f);
        Assert.InRange(fill.fillAmount, 0.45f, 0.55f);
        Seconds(0.8f);
        Keyboard.current[Key.E].Release();
        Frames();

        Assert.Equal("chopped_lettuce", IdOf(board.CurrentObject));
        // After release the fill is back at 0, and the tap prompt offers the chopped lettuce.
        Assert.Equal(0f, fill.fillAmount);
        Assert.True(TapShown);
    }

    [Theory]
    [InlineData("release")]
    [InlineData("turn away")]
    [InlineData("carry")]
    public void Cutting_StopsAndStartsOver_WhenInterrupted(string interruption)
    {
        CuttingStation board = UnityEngine.Object.FindFirstObjectByType<CuttingStation>();
        Place(Data("lettuce"), board);
        // In the carry row the player holds another lettuce, so the hands are never empty while E
        // is held.
        if (interruption == "carry")
        {
            TakeFromCrate(Data("lettuce"));
            Face(board);
        }

        // Two one-second spans add up to 2 s, more than the 1.5 s cut, so the lettuce stays whole
        // only if the interruption resets progress.
        Keyboard.current[Key.E].Press();
        Seconds(1f);
        if (interruption == "release")
        {
            Keyboard.current[Key.E].Release();
            Seconds(1f);
            Keyboard.current[Key.E].Press();
        }
        else if (interruption == "turn away")
        {
            // Facing +z for one frame looks away from the board; turning back to face west faces
            // it again, as Face left it.
            player.transform.rotation = Quaternion.LookRotation(Vector3.forward);
            Frames();
            player.transform.rotation = Quaternion.LookRotation(Vector3.left);
        }
        Seconds(1f);
        Keyboard.current[Key.E].Release();
        Frames();

        Assert.Equal("lettuce", IdOf(board.CurrentObject));
    }

    // Sink, dish rack and trash.
    [Fact]
    public void DirtyDishWashedAtTheSink_RackDishesTakenReturnedAndPlated_TrashLeavesItsResult()
    {
        SinkStation sink = UnityEngine.Object.FindFirstObjectByType<SinkStation>();
        DishRackStation rack = UnityEngine.Object.FindFirstObjectByType<DishRackStation>();
        // Salad's trash result is set to dish, so the last trash tap can check it.
        Data("salad").trashResultItem = Data("dish");

        // A dirty dish is bought from the crate instead of waiting for a table.
        TakeFromCrate(Data("dirty_dish"));
        Face(sink);
        Tap(Key.Space);
        Assert.Equal(1, sink.CurrentDirtyDishCount);
        Hold(Key.E, 1.1f);
        Assert.Equal("dish", Held);
        Assert.Equal(0, sink.CurrentDirtyDishCount);

        // Trashing the clean dish leaves the hands empty.
        FaceTrash();
        Assert.True(TapShown);
        Tap(Key.Space);
        Assert.False(carry.IsCarrying);

        // The rack starts with 3: taking a dish leaves 2, and putting it back restores 3.
        Face(rack);
        Tap(Key.Space);
        Assert.Equal("dish", Held);
        Assert.Equal(2, rack.CurrentDishCount);
        Tap(Key.Space);
        Assert.False(carry.IsCarrying);
        Assert.Equal(3, rack.CurrentDishCount);

        // Chopped lettuce at the rack is plated onto one of its dishes, bringing the count to 2.
        TakeFromCrate(Data("chopped_lettuce"));
        Face(rack);
        Tap(Key.Space);
        Assert.Equal("salad", Held);
        Assert.Equal(2, rack.CurrentDishCount);

        // Trashing the salad leaves its trash result, dish, in hand.
        FaceTrash();
        Tap(Key.Space);
        Assert.Equal("dish", Held);
    }

    [Fact]
    public void Sink_StoresAtMostThreeDirtyDishes_AndWashesOnlyIntoEmptyHands()
    {
        SinkStation sink = UnityEngine.Object.FindFirstObjectByType<SinkStation>();
        // Three dirty dishes fill the sink.
        for (int i = 0; i < 3; i++)
        {
            TakeFromCrate(Data("dirty_dish"));
            Face(sink);
            Tap(Key.Space);
        }
        // A fourth is refused: no prompt shows, the tap keeps it in hand, and the hold does not
        // wash because the hands are not empty.
        TakeFromCrate(Data("dirty_dish"));
        Face(sink);

        Assert.False(TapShown);
        Assert.False(HoldShown);
        Tap(Key.Space);
        Hold(Key.E, 1.1f);

        Assert.Equal("dirty_dish", Held);
        Assert.Equal(3, sink.CurrentDirtyDishCount);
    }

    [Theory]
    [InlineData(null, 0)]
    [InlineData("dish", 3)]
    [InlineData("chopped_lettuce", 0)]
    public void Rack_RefusesWithoutADishInStock_OrAnEmptyDishWhenFull(string heldId, int stock)
    {
        DishRackStation rack = UnityEngine.Object.FindFirstObjectByType<DishRackStation>();
        // The private stock field is set directly. The rows are empty hands with stock 0, a clean
        // dish with stock 3 and chopped lettuce with stock 0.
        RestaurantScene.Set(rack, "currentDishCount", stock);
        if (heldId != null)
            TakeFromCrate(Data(heldId));
        Face(rack);

        Assert.False(TapShown);
        // The tap must change neither the hands nor the stock.
        Tap(Key.Space);

        Assert.Equal(heldId, Held);
        Assert.Equal(stock, rack.CurrentDishCount);
    }

    [Fact]
    public void Trash_RefusesAnItemThatCannotBeTrashed()
    {
        // pan is marked as not trashable, and the trash must refuse it.
        KitchenItemData pan = NewItem("pan");
        pan.canBeTrashed = false;
        TakeFromCrate(pan);
        FaceTrash();

        Assert.False(TapShown);
        Tap(Key.Space);

        Assert.Equal("pan", Held);
    }

    /// <summary>
    /// Both prompt checks find components on inactive children too and report the prompt object's
    /// own active flag.
    /// </summary>
    private bool TapShown => player.transform.GetComponentInChildren<TapPromptUI>(true).gameObject.activeSelf;

    private bool HoldShown => HoldPrompt.gameObject.activeSelf;

    /// <summary>
    /// The name filter picks the HoldPromptUI called HoldPrompt among the player's components.
    /// </summary>
    private HoldPromptUI HoldPrompt =>
        Array.Find(player.transform.GetComponentsInChildren<HoldPromptUI>(true), p => p.name == "HoldPrompt");

    private string Held => IdOf(carry.CarriedObject);

    /// <summary>
    /// Looks item data up by id through the carry controller.
    /// </summary>
    private KitchenItemData Data(string id) => carry.GetKitchenItemDataById(id);

    private static string IdOf(GameObject item)
    {
        // Returns null for no object, no KitchenItemInstance or no data, so assertions can compare
        // against null.
        if (item == null)
            return null;
        KitchenItemInstance instance = item.GetComponent<KitchenItemInstance>();
        return instance == null || instance.ItemData == null ? null : instance.ItemData.id;
    }

    /// <summary>A new kitchen item and its prefab.</summary>
    private static KitchenItemData NewItem(string id, params KitchenGameplaySupportType[] supports)
    {
        KitchenItemData data = ScriptableObject.CreateInstance<KitchenItemData>();
        data.id = id;
        data.itemName = id;
        // The prefab carries a KitchenItemInstance bound to the data, which IdOf reads back.
        data.prefab = GameObject.CreatePrefab(id);
        data.prefab.AddComponent<KitchenItemInstance>().SetItemData(data);
        // With no supports given, validGameplaySupports keeps its default.
        if (supports.Length > 0)
            data.validGameplaySupports = supports;
        return data;
    }

    /// <summary>Stands on the cell next to the target, east of it unless told otherwise, facing it.</summary>
    private void Face(Component target, int dx = 1, int dy = 0)
    {
        // The target's cell plus (dx,dy), with 0.5 added to reach the middle of the cell, gives
        // the standing point. LookRotation of the reversed offset turns the player back toward the
        // target, and the frame lets the interactor pick up the new target.
        Vector2Int cell = RestaurantScene.Grid.WorldToCell(target.transform.position);
        player.transform.position = new Vector3(cell.x + dx + 0.5f, 0f, cell.y + dy + 0.5f);
        player.transform.rotation = Quaternion.LookRotation(new Vector3(-dx, 0f, -dy));
        Frames();
    }

    /// <summary>Stands south of the trash, facing it: the scene's glass wall blocks it from the east.</summary>
    private void FaceTrash()
    {
        Face(UnityEngine.Object.FindFirstObjectByType<TrashStation>(), 0, -1);
    }

    private static void WaitUntil(Func<bool> condition, float seconds)
    {
        // Polls in 0.1 s steps for up to the given time and then asserts, so a timeout fails with
        // the condition still false.
        for (float t = 0f; t < seconds && !condition(); t += 0.1f)
            Seconds(0.1f);
        Assert.True(condition());
    }

    private static IngredientStation Crate()
    {
        // Finds the crate by object name prefix; Array.Find returns null when none matches.
        return Array.Find(UnityEngine.Object.FindObjectsByType<IngredientStation>(FindObjectsSortMode.None),
            s => s.name.StartsWith("LettuceCrate"));
    }

    /// <summary>Buys the item at the lettuce crate, its product swapped for the item.</summary>
    private void TakeFromCrate(KitchenItemData item)
    {
        IngredientStation crate = Crate();
        // Replacing the crate's prefab makes the purchase yield the given item, and the assertion
        // checks that it arrived.
        RestaurantScene.Set(crate, "ingredientPrefab", item.prefab);
        Face(crate);
        Tap(Key.Space);
        Assert.Equal(item.id, Held);
    }

    /// <summary>Buys the item and puts it on the holder with a tap, leaving the player facing it.</summary>
    private void Place(KitchenItemData item, Component holder)
    {
        TakeFromCrate(item);
        Face(holder);
        Tap(Key.Space);
        Assert.False(carry.IsCarrying);
    }

    /// <summary>The stove's support, the cutting board, or a plain counter placed on a free kitchen cell.</summary>
    private static Component Holder(string name)
    {
        if (name == "stove")
            return UnityEngine.Object.FindFirstObjectByType<StoveCookingStation>().GetComponent<KitchenGameplaySupport>();
        if (name == "board")
            return UnityEngine.Object.FindFirstObjectByType<CuttingStation>();

        GridManager grid = RestaurantScene.Grid;
        // Tries column 0 row by row until a shop counter places; that counter's
        // CounterRuntimeStorage becomes the holder.
        for (int y = 0; y < grid.height; y++)
        {
            Vector2Int cell = new Vector2Int(0, y);
            if (grid.PlaceObject(grid.shopDatabase.GetById("counter"), cell, Quaternion.identity))
            {
                grid.TryGetPlacedObjectAtCell(cell, PlacementSurfaceType.Floor, out PlaceableObject counter);
                return counter.GetComponent<CounterRuntimeStorage>();
            }
        }
        throw new InvalidOperationException("no free kitchen cell for a counter");
    }

    private static GameObject HeldOn(Component holder)
    {
        // A component that matches neither pattern is cast to CounterRuntimeStorage, which throws
        // for any other type.
        if (holder is KitchenGameplaySupport support)
            return support.CurrentObject;
        if (holder is ProcessStation station)
            return station.CurrentObject;
        return ((CounterRuntimeStorage)holder).CurrentObject;
    }

    /// <summary>Gives the stove one recipe, patty to cooked patty in 2 s, with a sound and both particle kinds.</summary>
    private static StoveCookingRecipeData StoveRecipe(StoveCookingStation stove, StoveRecipeVisualMode mode)
    {
        StoveCookingRecipeData recipe = ScriptableObject.CreateInstance<StoveCookingRecipeData>();
        recipe.inputItem = NewItem("patty", KitchenGameplaySupportType.Counter, KitchenGameplaySupportType.Stove);
        recipe.resultItem = NewItem("cooked_patty", KitchenGameplaySupportType.Counter, KitchenGameplaySupportType.Stove);
        // The stove tests count against these 2 s: 1 s for half the bar, 2.1 s for a finished
        // patty.
        recipe.cookingTime = 2f;
        recipe.visualMode = mode;
        recipe.cookingLoopSound = new AudioClip("Sizzle");
        recipe.fryingParticlesPrefab = GameObject.CreatePrefab("Frying");
        // Each prefab gets a ParticleSystem, so the stove's instances can report isPlaying.
        recipe.fryingParticlesPrefab.AddComponent<ParticleSystem>();
        recipe.smokeParticlesPrefab = GameObject.CreatePrefab("Smoke");
        recipe.smokeParticlesPrefab.AddComponent<ParticleSystem>();
        StoveCookingRecipeDatabase database = ScriptableObject.CreateInstance<StoveCookingRecipeDatabase>();
        database.recipes.Add(recipe);
        RestaurantScene.Set(stove, "recipeDatabase", database);
        return recipe;
    }
}
