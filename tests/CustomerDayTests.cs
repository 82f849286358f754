/*
 * Drives the restaurant gameplay scene frame by frame and checks customers, the queue, table
 * service, the day timer, the day summary, saving and money through the scene's own objects and
 * HUD texts. Each test starts from a freshly loaded scene and changes Inspector fields with
 * RestaurantScene.Set before pressing the open button. It then advances time with Seconds, Frames
 * or WaitFor and acts with Tap and Hold. Results are read only through scene lookups:
 * CustomerGroup objects, the table station, the player's carry controller, and named texts and
 * buttons. Most tests follow the same order: open the day, walk or tap to act, wait, then read the
 * HUD or the summary panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Customers and the day, played in the example's restaurant scene: the spawner, the queue, a
/// group at the table, the day timer, the day summary, money and the day number. The scene's
/// Inspector values are tweaked where a test needs other timings (more groups, shorter days).
/// Table at cell (8, 5) with seats north and south; the player stands west of it at (7.5, 5.5)
/// after walking east; the lettuce crate is on cell (0, 6), the dish rack on (0, 4).
/// </summary>
public class CustomerDayTests : TestWorld
{
    /// <summary>
    /// Time counted per frame by WaitFor, which turns a time budget into a frame count; for
    /// example, 1.3 s allows about 78 frames.
    /// </summary>
    private const float Step = 1f / 60f;

    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own load of the gameplay
    /// scene, and the two frames run before any field is looked up or changed.
    /// </summary>
    public CustomerDayTests()
    {
        RestaurantScene.Register();
        SceneManager.LoadScene(RestaurantScene.GameplayScene);
        Frames(2);
    }

    // ---------- 1. Spawning ----------

    [Fact]
    public void Spawning_FirstGroupOfTheFixedSizeAfterItsDelayOnlyInServiceThenAtRandomIntervals()
    {
        // A first group of two, then intervals drawn between 2 and 3 seconds.
        CustomerSpawner spawner = Find<CustomerSpawner>();
        RestaurantScene.Set(spawner, "firstGroupSize", 2);
        RestaurantScene.Set(spawner, "minSpawnInterval", 2f);
        RestaurantScene.Set(spawner, "maxSpawnInterval", 3f);

        // Before Open the spawner stays idle even after three seconds, so spawning depends on
        // service being open.
        Seconds(3f);
        Assert.Empty(Groups());

        Open();
        Seconds(0.9f);
        Assert.Empty(Groups());
        // The first group appears between 0.9 s and 1.1 s after opening, which brackets its spawn
        // delay.
        Seconds(0.2f);
        Assert.Equal(2, Assert.Single(Groups()).GroupSize);

        // At 2.9 s after opening, about 1.8 s after the first spawn, the 2 s minimum interval has
        // not yet passed.
        Seconds(1.8f);
        Assert.Single(Groups());
        // The budget reaches about 3.1 s after the first spawn, just past the 3 s maximum, so the
        // second group must have come by then.
        Assert.True(WaitFor(() => Groups().Length == 2, 1.3f));
    }

    [Theory]
    [InlineData(1)]
    [InlineData(3)]
    [InlineData(4)]
    public void Spawning_RandomGroupSizesFollowTheWeights(int size)
    {
        CustomerSpawner spawner = Find<CustomerSpawner>();
        // With the fixed first spawn off, even the first group's size comes from the weights.
        RestaurantScene.Set(spawner, "useFixedFirstSpawn", false);
        RestaurantScene.Set(spawner, "minSpawnInterval", 0.5f);
        RestaurantScene.Set(spawner, "maxSpawnInterval", 0.5f);
        // Only the wanted size has weight 1 and the others 0, so it is the only possible draw; for
        // example, size 3 sets groupSize3Weight to 1 and the weights for sizes 1, 2 and 4 to 0.
        for (int i = 1; i <= 4; i++)
            RestaurantScene.Set(spawner, "groupSize" + i + "Weight", i == size ? 1f : 0f);

        Open();

        Assert.True(WaitFor(() => Groups().Length == 1, 1f));
        Assert.Equal(size, Groups()[0].GroupSize);
    }

    // ---------- 2. Queue ----------

    [Fact]
    public void Queue_GroupWaitsOnItsSlotsShowsPatienceAfterArrivingAndLeavesAngryAsLost()
    {
        RestaurantScene.Set(Find<CustomerSpawner>(), "firstGroupSize", 3);
        // Four seconds of queue patience and a ten-second day, so the group gives up before the
        // day ends and counts as lost.
        RestaurantScene.Set(Find<CustomerQueue>(), "queuePatienceTime", 4f);
        RestaurantScene.Set(Find<DayTimerManager>(), "dayDuration", 10f);
        Open();
        Assert.True(WaitFor(() => Groups().Length == 1, 1.5f));
        CustomerGroup group = Groups()[0];

        // Three customers, too many for the two-seat table: they walk to slots 0, 1 and 2.
        Assert.True(group.IsWaitingInQueue);
        Assert.Null(group.GetComponentInChildren<CustomerQueuePatienceUI>());
        // The patience bar stays hidden while the customers walk; this waits until every member
        // has arrived.
        Assert.True(WaitFor(() => Array.TrueForAll(Customers(group), c => c.HasArrived), 3f));
        // Slots 0 and 1 share x 12.5 at z 5.5 and 6.5; slot 2 starts the next column at x 13.5.
        AssertAt(Customers(group)[0], 12.5f, 5.5f);
        AssertAt(Customers(group)[1], 12.5f, 6.5f);
        AssertAt(Customers(group)[2], 13.5f, 5.5f);
        Assert.Null(group.GetComponentInChildren<CustomerQueuePatienceUI>());

        // The bar appears within 1.6 s after arrival, not at arrival itself.
        Assert.True(WaitFor(() => group.GetComponentInChildren<CustomerQueuePatienceUI>() != null, 1.6f));
        Image fill = group.GetComponentInChildren<CustomerQueuePatienceUI>().GetComponentInChildren<Image>(true);
        Seconds(2f);
        // Two seconds into four seconds of patience, the fill is near 0.5.
        Assert.InRange(fill.fillAmount, 0.4f, 0.6f);

        // Once patience runs out the group leaves angry and no longer counts as waiting.
        Assert.True(WaitFor(() => group.State == CustomerGroupState.LeavingAngry, 2.5f));
        Assert.False(group.IsWaitingInQueue);
        Assert.True(WaitFor(() => Groups().Length == 0, 4f));

        Assert.True(WaitFor(SummaryShown, 4f));
        // The lost count is per customer, so one group of three gives 3.
        Assert.Equal("Clientes perdidos: 3", Text("LostText"));
    }

    [Fact]
    public void Queue_GroupsTakeWholeRowsAndTheSpawnerIsRefusedWhenTheQueueIsFull()
    {
        CustomerSpawner spawner = Find<CustomerSpawner>();
        RestaurantScene.Set(spawner, "minSpawnInterval", 0.5f);
        RestaurantScene.Set(spawner, "maxSpawnInterval", 0.5f);
        RestaurantScene.Set(spawner, "groupSize2Weight", 0f);
        RestaurantScene.Set(spawner, "groupSize3Weight", 0f);
        RestaurantScene.Set(spawner, "groupSize4Weight", 0f);
        Open();

        // Groups of one arrive every half second, since weights 2 to 4 are 0; six seconds is time
        // enough for many more than the three that stay.
        Seconds(6f);

        // The first group of one sits at the table; the next two wait, one a row each; the rest
        // are refused.
        CustomerGroup[] groups = Groups();
        // One group at the table plus two in the queue; the spawner is refused after that, even
        // though each waiting group is a single customer.
        Assert.Equal(3, groups.Length);
        List<CustomerGroup> waiting = new List<CustomerGroup>(Array.FindAll(groups, g => g.IsWaitingInQueue));
        Assert.Equal(2, waiting.Count);
        // Sorting by x puts the nearer queue column first; the two singles stand at 12.5 and 13.5,
        // one column each, and never share the two slots of a column.
        waiting.Sort((a, b) => Customers(a)[0].transform.position.x.CompareTo(Customers(b)[0].transform.position.x));
        AssertAt(Customers(waiting[0])[0], 12.5f, 5.5f);
        AssertAt(Customers(waiting[1])[0], 13.5f, 5.5f);
    }

    [Theory]
    [InlineData(2, true)]
    [InlineData(3, false)]
    public void Queue_GroupGoesToTheTableOnlyWhenItHasASeatForEveryMember(int size, bool seated)
    {
        // With size 2 every member has a seat at the two-seat table; with 3 the group stays in the
        // queue even though the table is free.
        RestaurantScene.Set(Find<CustomerSpawner>(), "firstGroupSize", size);
        Open();

        Seconds(5f);

        CustomerGroup group = Assert.Single(Groups());
        Assert.Equal(seated, group.IsSeated);
        Assert.Equal(!seated, group.IsWaitingInQueue);
        Assert.Equal(seated, Table().IsOccupied);
    }

    [Fact]
    public void Queue_WaitingGroupTakesTheTableOnceItsGroupHasLeft()
    {
        CustomerSpawner spawner = Find<CustomerSpawner>();
        RestaurantScene.Set(spawner, "orderAttentionTime", 2f);
        RestaurantScene.Set(spawner, "minSpawnInterval", 0.5f);
        RestaurantScene.Set(spawner, "maxSpawnInterval", 0.5f);
        Open();
        Assert.True(WaitFor(() => Groups().Length == 2, 2f));
        // Intervals of 60 s keep a third group from coming during the test.
        RestaurantScene.Set(spawner, "minSpawnInterval", 60f);
        RestaurantScene.Set(spawner, "maxSpawnInterval", 60f);
        CustomerGroup first = Array.Find(Groups(), g => !g.IsWaitingInQueue);
        CustomerGroup second = Array.Find(Groups(), g => g.IsWaitingInQueue);

        // No order is taken, so with 2 s of order attention the first group leaves; a destroyed
        // Unity object compares equal to null, so this waits until it is destroyed.
        Assert.True(WaitFor(() => first == null, 12f));

        // Only then does the waiting group move to the table and become its current group.
        Assert.True(WaitFor(() => second.IsSeated, 5f));
        Assert.Same(second, Table().CurrentGroup);
    }

    // ---------- 3. A group at its table ----------

    [Fact]
    public void Table_GroupSitsOrdersIsServedPaysEatsLeavesByTheExitAndLeavesDirtyDishes()
    {
        Open();
        WalkToTable();
        Assert.True(WaitFor(() => Groups().Length == 1, 1f));
        CustomerGroup group = Groups()[0];
        CustomerController customer = Customers(group)[0];
        TableStation table = Table();

        Assert.True(WaitFor(() => group.State == CustomerGroupState.ThinkingOrder, 8f));
        // The single customer sits in the north seat, cell (8, 6), and no order status is shown
        // while thinking.
        AssertAt(customer, 8.5f, 6.5f);
        Assert.False(Child(table, "OrderStatus").activeSelf);

        Assert.True(WaitFor(() => group.State == CustomerGroupState.WaitingToOrder, 1.2f));
        Assert.True(Child(table, "OrderIcon").activeInHierarchy);

        // Space, facing the table, takes the order; the customer's bubble then shows the ordered
        // salad and the table shows the food icon.
        Tap(Key.Space);
        Assert.True(group.HasTakenOrder);
        Assert.Equal(CustomerGroupState.WaitingForFirstDish, group.State);
        Assert.Equal("Salad", group.Orders[0].menuItem.itemName);
        GameObject bubble = Child(customer, "Bubble");
        Assert.True(bubble.activeSelf);
        Assert.Equal("SaladIcon", bubble.GetComponent<Image>().sprite.name);
        Assert.True(Child(table, "FoodIcon").activeInHierarchy);

        // One salad served adds 60 to the starting 100, giving 160.
        CarrySalad();
        Tap(Key.Space);
        Assert.Equal("160", Text("CashText"));
        Assert.Equal(CustomerGroupState.Eating, group.State);
        Assert.False(bubble.activeSelf);
        Assert.False(Carry().IsCarrying);

        // Dirty dishes appear within 5.5 s and the group is destroyed after that; the table is
        // then unoccupied but stays unavailable until the dish is taken.
        Assert.True(WaitFor(() => table.HasDirtyDishes, 5.5f));
        Assert.True(WaitFor(() => group == null, 5f));
        Assert.False(table.IsOccupied);
        Assert.False(table.IsAvailable);

        // Picking up the dirty dish is what makes the table available again.
        Tap(Key.Space);
        Assert.Equal("Dirty Dish", Carry().CarriedObject.GetComponent<KitchenItemInstance>().ItemData.itemName);
        Assert.True(table.IsAvailable);
    }

    [Theory]
    [InlineData(1f, "Vendido: 60", "Bonus buen servicio: 10", "Clientes atendidos: 1", "Clientes perdidos: 0")]
    [InlineData(5f, "Vendido: 50", "Bonus buen servicio: 0", "Clientes atendidos: 1", "Clientes perdidos: 0")]
    [InlineData(9f, "Vendido: 0", "Bonus buen servicio: 0", "Clientes atendidos: 0", "Clientes perdidos: 1")]
    public void Table_PaymentDependsOnHowLongTheFoodTook(float delay, string sold, string bonus, string served, string lost)
    {
        // Good service for 4 s, then normal service for 4 s more.
        CustomerSpawner spawner = Find<CustomerSpawner>();
        // Food served within 4 s is good service and within 8 s normal; the 6 s day ends before
        // the 9 s case serves.
        RestaurantScene.Set(spawner, "foodGoodServiceTime", 4f);
        RestaurantScene.Set(spawner, "foodNormalServiceTime", 4f);
        RestaurantScene.Set(Find<DayTimerManager>(), "dayDuration", 6f);
        Open();
        WalkToTable();
        TakeOrderWhenReady();

        // Traced: a delay of 1 is good service, 50 for the salad plus a 10 bonus counted in
        // Vendido; 5 is normal, 50 with no bonus; 9 is past 8 s, so the group has failed, nothing
        // is sold and one customer is lost.
        Seconds(delay);
        CarrySalad();
        Tap(Key.Space);

        // The summary waits for both the day's end and the group to be gone.
        Assert.True(WaitFor(SummaryShown, 12f));
        Assert.Equal(sold, Text("SoldText"));
        Assert.Equal(bonus, Text("BonusText"));
        Assert.Equal(served, Text("ServedText"));
        Assert.Equal(lost, Text("LostText"));
    }

    [Fact]
    public void Table_GroupLeavesAngryAndTheTableStaysFreeWhenNobodyTakesTheOrder()
    {
        // Nobody stands at the table, so the order is never taken; after 3 s of order attention
        // the group leaves angry with failed food service and the order status hidden.
        RestaurantScene.Set(Find<CustomerSpawner>(), "orderAttentionTime", 3f);
        RestaurantScene.Set(Find<DayTimerManager>(), "dayDuration", 6f);
        Open();
        Assert.True(WaitFor(() => Groups().Length == 1 && Groups()[0].State == CustomerGroupState.WaitingToOrder, 10f));
        CustomerGroup group = Groups()[0];

        Assert.True(WaitFor(() => group.State == CustomerGroupState.LeavingAngry, 3.2f));
        Assert.Equal(CustomerServiceQuality.Failed, group.FoodServiceQuality);
        Assert.False(Child(Table(), "OrderStatus").activeSelf);

        Assert.True(WaitFor(() => group == null, 5f));
        // Once the angry group is gone the table is available right away, with nothing to collect.
        Assert.True(Table().IsAvailable);
        Assert.True(WaitFor(SummaryShown, 3f));
        Assert.Equal("Clientes perdidos: 1", Text("LostText"));
    }

    [Theory]
    [InlineData(2f, "220", "Clientes perdidos: 0")]
    [InlineData(9f, "100", "Clientes perdidos: 2")]
    public void Table_TheRestOfTheGroupMustBeServedWithinTheServeTogetherTime(float delay, string cash, string lost)
    {
        // Two customers; after the first salad the group waits for all dishes, and the second must
        // follow within the serve-together time.
        RestaurantScene.Set(Find<CustomerSpawner>(), "firstGroupSize", 2);
        RestaurantScene.Set(Find<DayTimerManager>(), "dayDuration", 6f);
        Open();
        WalkToTable();
        TakeOrderWhenReady();
        CarrySalad();
        Tap(Key.Space);
        Assert.Equal(CustomerGroupState.WaitingForAllDishes, Groups()[0].State);

        Seconds(delay);
        CarrySalad();
        Tap(Key.Space);

        // After 2 s both pay: 100 + 2 × 60 = 220. After 9 s the cash stays at the starting 100 and
        // both customers count as lost; dirty dishes are left in both cases.
        Assert.Equal(cash, Text("CashText"));
        Assert.True(WaitFor(() => Groups().Length == 0, 15f));
        Assert.True(Table().HasDirtyDishes);
        Assert.True(WaitFor(SummaryShown, 2f));
        Assert.Equal(lost, Text("LostText"));
    }

    [Theory]
    [InlineData(false)] // served and eaten, with no dirty dish prefab: nothing is left to collect
    [InlineData(true)]  // left angry; its dirty dish is taken while the group walks out
    public void Table_IsFreeAgainOnceTheGroupIsGoneAndNoDirtyDishIsLeft(bool angry)
    {
        // In the angry case a group of two, served once, never gets its second dish; otherwise one
        // customer with no dirty dish prefab, so no dish appears.
        RestaurantScene.Set(Find<CustomerSpawner>(), "firstGroupSize", angry ? 2 : 1);
        if (!angry)
            RestaurantScene.Set(Table(), "dirtyDishPrefab", null);
        Open();
        WalkToTable();
        TakeOrderWhenReady();
        CarrySalad();
        Tap(Key.Space);
        CustomerGroup group = Groups()[0];

        if (angry)
        {
            Assert.True(WaitFor(() => group.State == CustomerGroupState.LeavingAngry, 10f));
            // The dish is picked up while the group is still walking out; once the group is gone
            // nothing is left and the table is free.
            Tap(Key.Space);
            Assert.True(Carry().IsCarrying);
        }

        Assert.True(WaitFor(() => group == null, 15f));
        Assert.False(Table().HasDirtyDishes);
        Assert.True(Table().IsAvailable);
    }

    // ---------- 4. Day timer ----------

    [Fact]
    public void DayTimer_RunsWithServiceTurnsToRushMusicEndsTheDayAndShowsTheSummaryOnceNoGroupIsLeft()
    {
        // A ten-second day; a group of three waits in the queue; the next group would come at 10.5 s.
        CustomerSpawner spawner = Find<CustomerSpawner>();
        RestaurantScene.Set(spawner, "firstGroupSize", 3);
        RestaurantScene.Set(spawner, "minSpawnInterval", 9.5f);
        RestaurantScene.Set(spawner, "maxSpawnInterval", 9.5f);
        RestaurantScene.Set(Find<DayTimerManager>(), "dayDuration", 10f);
        // Two seconds before opening leave the timer at its full 00:10.
        Seconds(2f);
        Assert.Equal("00:10", Text("DayTimeText"));

        Open();
        // Four seconds in, 6 of 10 seconds remain, and the fill and the slider both show that
        // remaining fraction of 0.6.
        Seconds(4f);
        Assert.Equal("00:06", Text("DayTimeText"));
        Assert.InRange(Child(Hud(), "DayProgressFill").GetComponent<Image>().fillAmount, 0.58f, 0.62f);
        Assert.InRange(Child(Hud(), "DayProgressSlider").GetComponent<Slider>().value, 0.58f, 0.62f);
        Assert.Equal("GameplayMusic", Music());

        // At 8.5 s, with 1.5 s left, the music has switched to the rush loop.
        Seconds(4.5f);
        Assert.Equal("RushMusic", Music());

        // At the end the waiting group is sent away, not counted as lost, and the summary waits
        // for it to be gone.
        Assert.True(WaitFor(() => DayTimerManager.Instance.IsDayEnded, 2f));
        Assert.Equal("00:00", Text("DayTimeText"));
        CustomerGroup group = Assert.Single(Groups());
        Assert.Equal(CustomerGroupState.LeavingAngry, group.State);
        // The summary is held back while the sent-away group still exists.
        Assert.False(SummaryShown());

        Assert.True(WaitFor(SummaryShown, 4f));
        Assert.Empty(Groups());
        Assert.Equal("Clientes perdidos: 0", Text("LostText"));
    }

    // ---------- 5. Day summary ----------

    [Fact]
    public void Summary_ShowsTheDayPausesTimeAndContinuesToAPreparedAndSavedNextDay()
    {
        // A 12-second day leaves time to serve and to fetch a dish before it ends.
        RestaurantScene.Set(Find<DayTimerManager>(), "dayDuration", 12f);
        Open();
        WalkToTable();
        TakeOrderWhenReady();
        CarrySalad();
        Tap(Key.Space);
        // A clean dish from the rack stays in hand at the end of the day.
        Hold(Key.S, 0.2f);
        // Holding S and then A walks to the dish rack; the tap takes a clean dish and lowers the
        // rack from 3 to 2.
        Hold(Key.A, 1.2f);
        Tap(Key.Space);
        Assert.Equal(2, Find<DishRackStation>().CurrentDishCount);
        Assert.True(Carry().IsCarrying);

        // Traced: one salad in good service gives sold 60 including the 10 bonus, nothing spent
        // and profit 60.
        Assert.True(WaitFor(SummaryShown, 10f));
        Assert.Equal("Vendido: 60", Text("SoldText"));
        Assert.Equal("Bonus buen servicio: 10", Text("BonusText"));
        Assert.Equal("Gastado: 0", Text("SpentText"));
        Assert.Equal("Beneficio: 60", Text("NetText"));
        Assert.Equal("Clientes atendidos: 1", Text("ServedText"));
        Assert.False(RestaurantScene.Texts["CashText"].gameObject.activeInHierarchy);
        // With timeScale at 0 a further second leaves Time.time unchanged, so the summary pauses
        // the game clock.
        Assert.Equal(0f, Time.timeScale);
        float pausedAt = Time.time;
        Seconds(1f);
        Assert.Equal(pausedAt, Time.time);
        Assert.True(Table().HasDirtyDishes);

        Click("ContinueButton");
        Frames();

        Assert.False(SummaryShown());
        Assert.Equal(1f, Time.timeScale);
        Assert.True(RestaurantScene.Texts["CashText"].gameObject.activeInHierarchy);
        Assert.Equal("Día 2", Text("DayText"));
        Assert.Equal("00:12", Text("DayTimeText"));
        Assert.Equal(GameMode.Preparation, GameModeManager.Instance.CurrentMode);
        // The player is back at the spawn cell with empty hands, the rack is refilled to 3 and the
        // dirty dishes are cleared.
        AssertAt(RestaurantScene.Player.transform, 3.5f, 5.5f);
        Assert.False(Carry().IsCarrying);
        Assert.Equal(3, Find<DishRackStation>().CurrentDishCount);
        Assert.False(Table().HasDirtyDishes);
        Assert.True(Table().IsAvailable);
        SaveGameData saved;
        // Continuing also saves day 2, money 160 (100 + 60) and 11 placed objects.
        Assert.True(SaveGameManager.TryLoadData(out saved));
        Assert.Equal(2, saved.currentDay);
        Assert.Equal(160, saved.currentMoney);
        Assert.Equal(11, saved.placedObjects.Count);
    }

    [Fact]
    public void Summary_RestartReloadsTheDayFromTheLastSave()
    {
        // Day one: buying lettuce drops the cash from 100 to 90, which Continue saves together
        // with day 2.
        ShortenDay();
        Open();
        TakeLettuce();
        Assert.True(WaitFor(SummaryShown, 6f));
        Click("ContinueButton");
        Frames();

        ShortenDay();
        Open();
        TakeLettuce();
        // Day two spends another 10, from 90 to 80, without saving.
        Assert.Equal("80", Text("CashText"));
        Assert.True(WaitFor(SummaryShown, 6f));

        Click("ResetButton");
        Frames(2);

        Assert.Equal(1f, Time.timeScale);
        // Reset reloads the last save, so the cash returns to 90, the day stays 2 in preparation
        // mode and time is unpaused.
        Assert.Equal("90", Text("CashText"));
        Assert.Equal("Día 2", Text("DayText"));
        Assert.Equal(GameMode.Preparation, GameModeManager.Instance.CurrentMode);
        Assert.False(SummaryShown());
    }

    [Theory]
    [InlineData("SaveAndExitButton", RestaurantScene.MenuScene, 2, 1f)]
    [InlineData("ExitWithoutSaveButton", RestaurantScene.MenuScene, 0, 1f)]
    [InlineData("CancelExitButton", RestaurantScene.GameplayScene, 0, 0f)]
    public void Summary_ExitDialogSavesAndLeavesLeavesOrGoesBackToThePanel(string button, string scene, int savedDay, float timeScale)
    {
        ShortenDay();
        Open();
        Assert.True(WaitFor(SummaryShown, 6f));

        // The exit dialog hides Continue and shows its three choices.
        Click("ExitButton");
        Assert.True(RestaurantScene.Buttons[button].gameObject.activeInHierarchy);
        Assert.False(RestaurantScene.Buttons["ContinueButton"].gameObject.activeInHierarchy);
        Click(button);
        Frames(2);

        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        SaveGameData saved;
        // A missing save reads as 0: only Save and exit writes day 2, and Cancel stays in the
        // paused scene with Continue shown again.
        Assert.Equal(savedDay, SaveGameManager.TryLoadData(out saved) ? saved.currentDay : 0);
        Assert.Equal(timeScale, Time.timeScale);
        if (scene == RestaurantScene.GameplayScene)
            Assert.True(RestaurantScene.Buttons["ContinueButton"].gameObject.activeInHierarchy);
    }

    [Fact]
    public void Summary_SaveAndExitInPlacePlaysTheNextDayWithAFreshTimerAndSavesItToo()
    {
        // With menu loading off, Save and exit stays in this scene and starts the next day here.
        RestaurantScene.Set(Find<DaySummaryManager>(), "loadMenuSceneOnExit", false);
        ShortenDay();
        Open();
        Assert.True(WaitFor(SummaryShown, 6f));
        Click("ExitButton");
        Click("SaveAndExitButton");
        Frames(2);
        // The fresh timer shows the full five seconds.
        Assert.Equal("00:05", Text("DayTimeText"));

        Open();
        Assert.True(WaitFor(SummaryShown, 6f));
        Click("ContinueButton");
        Frames();

        SaveGameData saved;
        Assert.True(SaveGameManager.TryLoadData(out saved));
        // Continuing after that second day saves day 3, so the next day started in place is saved
        // too.
        Assert.Equal(3, saved.currentDay);
        Assert.Equal("Día 3", Text("DayText"));
    }

    // ---------- 6. Money and day ----------

    [Fact]
    public void Money_SpendAndRefundShowOnTheHudAndMoneyAndDayAreReadBackAtTheNextStart()
    {
        // A fresh scene with no save starts with 100 and day 1.
        Assert.Equal("100", Text("CashText"));
        Assert.Equal("Día 1", Text("DayText"));
        ShortenDay();
        Open();

        // The crate charges 10 for the lettuce.
        TakeLettuce();
        Assert.Equal("90", Text("CashText"));
        // Tapping the crate while carrying gives the lettuce back and refunds the 10; a third tap
        // buys it again.
        Tap(Key.Space);
        Assert.False(Carry().IsCarrying);
        Assert.Equal("100", Text("CashText"));
        Tap(Key.Space);
        Assert.Equal("90", Text("CashText"));

        Assert.True(WaitFor(SummaryShown, 6f));
        // Only purchases count as spent: 10 spent and nothing sold gives a profit of -10.
        Assert.Equal("Gastado: 10", Text("SpentText"));
        Assert.Equal("Beneficio: -10", Text("NetText"));
        Click("ContinueButton");

        // The next start: the scene is loaded afresh and reads the save.
        SceneManager.LoadScene(RestaurantScene.GameplayScene);
        // After the reload, money and day come from the save that Continue wrote.
        Frames(2);
        Assert.Equal("90", Text("CashText"));
        Assert.Equal("Día 2", Text("DayText"));
        Assert.Equal(90, CurrencyManager.Instance.CurrentMoney);
        Assert.Equal(2, DayProgressManager.Instance.CurrentDay);
    }

    [Theory]
    [InlineData(9, false, "9")]
    [InlineData(10, true, "0")]
    public void Money_TheCrateSellsAnIngredientOnlyWhenItCanBeAfforded(int money, bool taken, string cash)
    {
        // Lettuce costs 10: with 9 the crate refuses and the cash is untouched; with 10 it sells
        // and leaves 0.
        CurrencyManager.Instance.SetMoney(money);
        Open();

        TakeLettuce();

        Assert.Equal(taken, Carry().IsCarrying);
        Assert.Equal(cash, Text("CashText"));
    }

    // ---------- helpers ----------

    private static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindFirstObjectByType<T>();
    }

    private static GameObject Child(Component root, string name)
    {
        // The search includes inactive objects, so hidden children such as OrderStatus are found;
        // it returns the first match by name, or null.
        foreach (Transform child in root.GetComponentsInChildren<Transform>(true))
        {
            if (child.name == name)
                return child.gameObject;
        }
        return null;
    }

    private static Transform Hud()
    {
        // HUD elements are found under the parent of the cash text.
        return RestaurantScene.Texts["CashText"].transform.parent;
    }

    private static CustomerGroup[] Groups()
    {
        return UnityEngine.Object.FindObjectsByType<CustomerGroup>(FindObjectsSortMode.None);
    }

    private static CustomerController[] Customers(CustomerGroup group)
    {
        // Only active customers are returned.
        return group.GetComponentsInChildren<CustomerController>(false);
    }

    private static TableStation Table()
    {
        return Find<TableStation>();
    }

    private static PlayerCarryController Carry()
    {
        return RestaurantScene.Player.GetComponent<PlayerCarryController>();
    }

    private static string Text(string name)
    {
        return RestaurantScene.Texts[name].text;
    }

    private static bool SummaryShown()
    {
        // The sold text is active only while the summary panel is up, so its visibility is used as
        // the panel's.
        return RestaurantScene.Texts["SoldText"].gameObject.activeInHierarchy;
    }

    private static string Music()
    {
        // Returns the name of the first looping, playing clip under the audio manager, or null
        // when none plays.
        foreach (AudioSource source in AudioManager.Instance.GetComponentsInChildren<AudioSource>(true))
        {
            if (source.loop && source.isPlaying && source.clip != null)
                return source.clip.name;
        }
        return null;
    }

    /// <summary>Clicks a button as the example does: only when shown and interactable.</summary>
    private static void Click(string name)
    {
        Button button = RestaurantScene.Buttons[name];
        // A hidden or disabled button fails the test instead of being clicked.
        Assert.True(button.gameObject.activeInHierarchy && button.interactable, name + " is not shown");
        button.onClick.Invoke();
    }

    private static void Open()
    {
        // One frame after the click lets the opening take effect.
        Click("OpenButton");
        Frames();
    }

    /// <summary>A five-second day with no customers.</summary>
    private static void ShortenDay()
    {
        // A 5 s day with the first spawn delay at 10 s, so no group comes before the day ends.
        RestaurantScene.Set(Find<DayTimerManager>(), "dayDuration", 5f);
        RestaurantScene.Set(Find<CustomerSpawner>(), "firstSpawnDelay", 10f);
    }

    /// <summary>From the spawn cell to the table's west side, facing it.</summary>
    private static void WalkToTable()
    {
        // Holding D for 0.8 s puts the player west of the table, facing it.
        Hold(Key.D, 0.8f);
    }

    /// <summary>From the spawn cell to the lettuce crate, facing it, and a tap.</summary>
    private static void TakeLettuce()
    {
        // W and then A lead from the spawn cell to face the crate on cell (0, 6).
        Hold(Key.W, 0.2f);
        Hold(Key.A, 0.4f);
        Tap(Key.Space);
    }

    private static void TakeOrderWhenReady()
    {
        // Waits up to 10 s for exactly one group ready to order, then one tap from the table side
        // takes the order.
        Assert.True(WaitFor(() => Groups().Length == 1 && Groups()[0].State == CustomerGroupState.WaitingToOrder, 10f));
        Tap(Key.Space);
        Assert.True(Groups()[0].HasTakenOrder);
    }

    /// <summary>Puts a finished salad in the player's hands, as the kitchen would.</summary>
    private static void CarrySalad()
    {
        // The salad prefab goes straight into the hands, skipping cooking; the assert fails if
        // TryCarry refuses it.
        Assert.True(Carry().TryCarry(Carry().GetKitchenItemDataById("salad").prefab));
    }

    private static bool WaitFor(Func<bool> condition, float maxSeconds)
    {
        // The condition is checked before each frame, so one that already holds costs no frame;
        // the check after the loop covers the last frame.
        for (float t = 0f; t < maxSeconds; t += Step)
        {
            if (condition())
                return true;
            Frames();
        }
        return condition();
    }

    private static void AssertAt(Component thing, float x, float z)
    {
        Vector3 p = thing.transform.position;
        // The tolerance is 0.2 on x and z; y is ignored.
        Assert.True(Mathf.Abs(p.x - x) < 0.2f && Mathf.Abs(p.z - z) < 0.2f, thing.name + " is at " + p);
    }
}
