/*
 * Exercises preparation mode in two kinds of scene. The grid-rule tests build a small scene by
 * hand: floor surfaces whose renderer bounds and ZoneSurface settings give each cell its zone and
 * blocked state, plus a GridManager that is set up while inactive. They then call placement,
 * pick-up and query methods on it directly. The remaining tests build the full restaurant scene,
 * move the player and simulate keys through TestWorld's frame and time helpers. They then read the
 * results back from the grid, the inventory, the preview object, the prompt UI and the game mode
 * manager. Each test starts its own scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Preparation (build mode): the grid's rules, placement from the inventory, pick-up, the layout
/// save, opening for service and the decorations that turn into kitchen items when service starts.
/// </summary>
public class PreparationTests : TestWorld
{
    // ---------------------------------------------------------------- grid rules (own small scene)

    /// <summary>
    /// Kitchen floor x 0..6 z 0..8, a kitchen wall (blocked) z 8..10, dining room x 6..11.25; the grid
    /// is 13 x 10, so column 12 lies under no surface.
    /// </summary>
    private static GridManager GridScene(params ShopItemData[] items)
    {
        Surface(GridZoneType.Kitchen, 0f, 6f, 0f, 8f, false);
        // The blocked flag makes rows 8 and 9 of the kitchen unusable even though they lie in the
        // Kitchen zone; the CanPlace case at (2, 8) depends on it.
        Surface(GridZoneType.Kitchen, 0f, 6f, 8f, 10f, true);
        Surface(GridZoneType.DiningRoom, 6f, 11.25f, 0f, 10f, false);

        GameObject go = new GameObject("GridManager");
        // The object stays inactive while the component is added, so the GridManager's Awake and
        // OnEnable run only at activation, after the database and the 13 x 10 size are set.
        go.SetActive(false);
        GridManager grid = go.AddComponent<GridManager>();
        grid.shopDatabase = ScriptableObject.CreateInstance<ShopDatabase>();
        grid.shopDatabase.items.AddRange(items);
        grid.width = 13;
        grid.height = 10;
        go.SetActive(true);
        return grid;
    }

    private static void Surface(GridZoneType zone, float minX, float maxX, float minZ, float maxZ, bool blocked)
    {
        GameObject floor = new GameObject(zone + "Floor");
        // The surface is centred on its rectangle, e.g. the kitchen floor sits at (3, 0, 4).
        floor.transform.position = new Vector3((minX + maxX) / 2f, 0f, (minZ + maxZ) / 2f);
        // The local bounds are centred at zero and span the rectangle, so the world bounds run
        // exactly from min to max on x and z: 6 x 8 for the kitchen floor.
        floor.AddComponent<Renderer>().localBounds = new Bounds(Vector3.zero, new Vector3(maxX - minX, 0.1f, maxZ - minZ));
        ZoneSurface surface = floor.AddComponent<ZoneSurface>();
        surface.zoneType = zone;
        surface.blocked = blocked;
    }

    private static ShopItemData Item(string id, PlacementSurfaceType surface = PlacementSurfaceType.Floor,
        GridZoneType zone = GridZoneType.Kitchen, int sizeX = 1, int sizeY = 1)
    {
        GameObject prefab = GameObject.CreatePrefab(id);
        // The item id on the prefab's PlaceableObject matches the shop item id, so placed
        // instances report which item they came from (placed.itemId and Layout rely on this).
        prefab.AddComponent<PlaceableObject>().itemId = id;
        prefab.AddComponent<Renderer>().material = new Material("Wood");
        ShopItemData item = ScriptableObject.CreateInstance<ShopItemData>();
        item.id = id;
        item.itemName = id;
        item.realPrefab = prefab;
        item.allowedSurface = surface;
        item.allowedZone = zone;
        // gridSize.x is the footprint along x before rotation; the Footprint theory shows it
        // swapping to z at 90 and 270 degrees.
        item.gridSize = new Vector2Int(sizeX, sizeY);
        return item;
    }

    private static ShopItemData Counter()
    {
        ShopItemData counter = Item("counter");
        // A KitchenObjectSupport with its default support type lets counter-top items stand on
        // this piece, and CounterRuntimeStorage gives it a held-object slot that blocks pick-up
        // while filled.
        counter.realPrefab.AddComponent<KitchenObjectSupport>();
        counter.realPrefab.AddComponent<CounterRuntimeStorage>();
        return counter;
    }

    private static PlaceableObject At(GridManager grid, int x, int y, PlacementSurfaceType surface)
    {
        PlaceableObject placed;
        // The bool result is ignored, and a null out value is read as "nothing on that layer of
        // the cell".
        grid.TryGetPlacedObjectAtCell(new Vector2Int(x, y), surface, out placed);
        return placed;
    }

    [Fact]
    public void Grid_FloorItemPlaced_CounterTopItemNeedsTheCounter_ThenBothPickedUpAgain()
    {
        ShopItemData counter = Counter();
        ShopItemData board = Item("cutting_board", PlacementSurfaceType.CounterTop);
        GridManager grid = GridScene(counter, board);
        Vector2Int cell = new Vector2Int(2, 3);

        // A counter at (2, 3) is accepted, and a second floor piece on the same cell is then
        // refused.
        Assert.True(grid.PlaceObject(counter, cell, Quaternion.identity));
        Assert.False(grid.CanPlaceObject(counter, cell));
        // The board is refused at (3, 3) because nothing on that cell's floor can carry it, but it
        // is accepted on the counter at (2, 3).
        Assert.False(grid.PlaceObject(board, new Vector2Int(3, 3), Quaternion.identity));
        Assert.True(grid.PlaceObject(board, cell, Quaternion.identity));
        Assert.Equal("cutting_board", grid.cells[cell].topItemId);
        Assert.False(grid.CanPlaceObject(board, cell));

        PlaceableObject placedCounter = At(grid, 2, 3, PlacementSurfaceType.Floor);
        PlaceableObject placedBoard = At(grid, 2, 3, PlacementSurfaceType.CounterTop);
        ShopItemData back;
        // The counter cannot be picked up while the board stands on it; once the board has been
        // taken back, it can.
        Assert.False(grid.TryPickUpPlacedObject(placedCounter, out back));
        Assert.True(grid.TryPickUpPlacedObject(placedBoard, out back));
        Assert.Same(board, back);
        Assert.True(grid.TryPickUpPlacedObject(placedCounter, out back));
        // Unity destroys objects at the end of the frame, so a frame must pass before the
        // overloaded == null check below sees both pieces gone.
        Frames();

        Assert.True(placedBoard == null && placedCounter == null);
        Assert.True(grid.IsCellFree(cell));
        Assert.False(grid.cells[cell].topOccupied);
        Assert.True(grid.CanPlaceObject(counter, cell));
    }

    [Theory]
    [InlineData(5, 3, 1, GridZoneType.Kitchen, true)]     // surface edge on a cell line: 0..6 gives cells 0..5
    [InlineData(6, 3, 1, GridZoneType.Kitchen, false)]    // the dining room
    [InlineData(6, 3, 1, GridZoneType.DiningRoom, true)]
    [InlineData(11, 3, 1, GridZoneType.DiningRoom, true)] // 6..11.25 reaches into cell 11
    [InlineData(12, 3, 1, GridZoneType.DiningRoom, false)] // under no surface: zone None, blocked
    [InlineData(2, 8, 1, GridZoneType.Kitchen, false)]    // the wall
    [InlineData(2, 10, 1, GridZoneType.Kitchen, false)]   // outside the grid
    [InlineData(4, 3, 2, GridZoneType.Kitchen, true)]     // cells 4..5
    [InlineData(5, 3, 2, GridZoneType.Kitchen, false)]    // cells 5..6: one leaves the zone
    public void CanPlace_FollowsZonesAndBlockedCellsOfTheSurfaces(int x, int y, int width, GridZoneType zone, bool expected)
    {
        // The zone argument decides which zone the item accepts, and sizeX widens it along x from
        // the anchor. For example, width 2 at x = 5 covers cells 5 and 6, and cell 6 is dining
        // room.
        ShopItemData item = Item("stool", zone: zone, sizeX: width);
        GridManager grid = GridScene(item);

        Assert.Equal(expected, grid.CanPlaceObject(item, new Vector2Int(x, y)));
        // On a fresh grid, actually placing must agree with the CanPlaceObject answer in every
        // case.
        Assert.Equal(expected, grid.PlaceObject(item, new Vector2Int(x, y), Quaternion.identity));
    }

    [Theory]
    [InlineData("counter", null, "", true)]          // a bare floor piece with the id "counter"
    [InlineData("Counter", null, "", true)]          // compared ignoring case
    [InlineData("shelf", null, "", false)]
    [InlineData("bench", "Counter", "", true)]       // no listed supports: counters only
    [InlineData("bench", "Table", "", false)]
    [InlineData("bench", "Table", "Table", true)]
    [InlineData("bench", "Counter", "Table", false)]
    public void CounterTopItem_NeedsAFloorPieceItMayStandOn(string floorId, string supportType, string validSupports, bool expected)
    {
        ShopItemData floor = Item(floorId);
        if (supportType != null)
            floor.realPrefab.AddComponent<KitchenObjectSupport>().supportType = Enum.Parse<KitchenSupportType>(supportType);
        ShopItemData lamp = Item("lamp", PlacementSurfaceType.CounterTop);
        // The comma list becomes the item's validSupports. An empty string gives an empty array,
        // which limits the lamp to counter-type supports; "Table" gives a one-entry array.
        lamp.validSupports = validSupports.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(Enum.Parse<KitchenSupportType>).ToArray();
        GridManager grid = GridScene(floor, lamp);
        // The floor piece is a 1 x 1 kitchen item on kitchen floor, so this placement is expected
        // to succeed in every case; the asserts below test only the lamp.
        grid.PlaceObject(floor, new Vector2Int(1, 1), Quaternion.identity);

        Assert.Equal(expected, grid.PlaceObject(lamp, new Vector2Int(1, 1), Quaternion.identity));
        // The cell's top layer is marked occupied exactly when the lamp was placed.
        Assert.Equal(expected, grid.cells[new Vector2Int(1, 1)].topOccupied);
    }

    [Theory]
    [InlineData(3, 1, 0f, "2,3 3,3 4,3")]
    [InlineData(3, 1, 90f, "3,2 3,3 3,4")]
    [InlineData(3, 1, 270f, "3,2 3,3 3,4")]
    [InlineData(3, 1, 44f, "2,3 3,3 4,3")]   // snapped to the nearest quarter turn
    [InlineData(3, 1, 136f, "2,3 3,3 4,3")]
    [InlineData(2, 2, 0f, "3,3 3,4 4,3 4,4")] // even sizes lean to the high side of the anchor
    public void Footprint_TurnsWithTheRotationAndIsFreedOnPickUp(int sizeX, int sizeY, float yaw, string cells)
    {
        ShopItemData item = Item("shelf", sizeX: sizeX, sizeY: sizeY);
        GridManager grid = GridScene(item);
        // With the anchor at (3, 3), a 3 x 1 piece at yaw 0 covers x 2..4 on row 3; at 90 or 270
        // it covers z 2..4 on column 3. The yaws 44 and 136 snap to 0 and 180, which give the same
        // cells for an odd length.
        Assert.True(grid.PlaceObject(item, new Vector2Int(3, 3), Quaternion.Euler(0f, yaw, 0f)));

        // Occupied base cells are sorted by x, then y, and written as "x,y" so the footprint can
        // be compared as one string.
        string occupied = string.Join(" ", grid.cells.Values.Where(c => c.baseOccupied)
            .Select(c => c.position).OrderBy(p => p.x).ThenBy(p => p.y).Select(p => p.x + "," + p.y));
        Assert.Equal(cells, occupied);

        ShopItemData back;
        Assert.True(grid.TryPickUpPlacedObject(At(grid, 3, 3, PlacementSurfaceType.Floor), out back));
        // Picking up through any footprint cell (here the anchor) must release every cell the
        // piece covered.
        Assert.DoesNotContain(grid.cells.Values, c => c.baseOccupied);
    }

    [Theory]
    [InlineData("counter", "nothing", true)]
    [InlineData("counter", "item on top", false)]
    [InlineData("counter", "object held", false)]
    [InlineData("stove", "object held", false)]
    [InlineData("table", "nothing", true)]
    [InlineData("table", "dirty", false)]
    [InlineData("counter", "static scene piece", false)]
    public void PickUp_RefusedWhileThePieceIsInUse(string pieceId, string state, bool expected)
    {
        ShopItemData counter = Counter();
        ShopItemData table = Item("table");
        table.realPrefab.AddComponent<TableStation>();
        ShopItemData stove = Item("stove");
        stove.realPrefab.AddComponent<KitchenGameplaySupport>();
        ShopItemData board = Item("cutting_board", PlacementSurfaceType.CounterTop);
        GridManager grid = GridScene(counter, table, stove, board);
        // pieceId selects which of the four registered items goes on (2, 2); the state checks
        // below then set up one kind of use.
        grid.PlaceObject(grid.shopDatabase.GetById(pieceId), new Vector2Int(2, 2), Quaternion.identity);
        PlaceableObject piece = At(grid, 2, 2, PlacementSurfaceType.Floor);

        if (state == "item on top")
            grid.PlaceObject(board, new Vector2Int(2, 2), Quaternion.identity);
        if (state == "object held" && pieceId == "counter")
            piece.GetComponent<CounterRuntimeStorage>().TrySetObject(new GameObject("Lettuce"));
        if (state == "object held" && pieceId == "stove")
            piece.GetComponent<KitchenGameplaySupport>().SetCurrentObject(new GameObject("Pan"));
        if (state == "dirty")
            piece.GetComponent<TableStation>().SetDirty();
        if (state == "static scene piece")
            piece.isStaticSceneObject = true;

        ShopItemData back;
        Assert.Equal(expected, grid.TryPickUpPlacedObject(piece, out back));
        // The base cell stays occupied exactly when the pick-up was refused.
        Assert.Equal(!expected, grid.cells[new Vector2Int(2, 2)].baseOccupied);
    }

    // ---------------------------------------------------------------- in the example's scene

    /// <summary>The restaurant scene as the start builds it, one frame in (every Start has run).</summary>
    private static void Restaurant()
    {
        RestaurantScene.Build();
        // Two frames pass so that every component's Start has run before the test reads the scene.
        Frames(2);
    }

    /// <summary>Puts the player on a cell, facing along (dx, dz), and lets the grid detector see it.</summary>
    private static void Stand(int x, int y, float dx, float dz)
    {
        // The player is set at the cell centre, e.g. (9, 7) becomes (9.5, 0, 7.5). The facing
        // decides which cell counts as "in front".
        RestaurantScene.Player.transform.position = new Vector3(x + 0.5f, 0f, y + 0.5f);
        RestaurantScene.Player.transform.rotation = Quaternion.LookRotation(new Vector3(dx, 0f, dz));
        // One frame lets the grid detector pick up the new cell and facing.
        Frames();
    }

    private static PlacementInventory Inventory => RestaurantScene.Player.GetComponent<PlacementInventory>();

    /// <summary>The shown placement preview, or null.</summary>
    private static GameObject Preview()
    {
        // The preview is recognised only by its name suffix, which is also why Layout leaves such
        // objects out.
        PlaceableObject preview = UnityEngine.Object.FindObjectsByType<PlaceableObject>(FindObjectsSortMode.None)
            .FirstOrDefault(p => p.name.EndsWith("_RuntimePreview"));
        return preview != null ? preview.gameObject : null;
    }

    /// <summary>
    /// The preview's material name tells the state: "PreviewValid" or "PreviewInvalid".
    /// </summary>
    private static string PreviewTint() => Preview().GetComponent<Renderer>().material.name;

    /// <summary>The pick-up prompt's fill, or -1 while the prompt is hidden.</summary>
    private static float PickUpFill()
    {
        HoldPromptUI prompt = RestaurantScene.Player.GetComponentsInChildren<HoldPromptUI>(true).First(p => p.name == "PickUpPrompt");
        // A hidden prompt reports -1, so a 0 result means the prompt is shown but empty.
        if (!prompt.gameObject.activeSelf)
            return -1f;
        return prompt.GetComponentsInChildren<UnityEngine.UI.Image>(true).First(i => i.name == "Fill").fillAmount;
    }

    [Fact]
    public void Placement_HeldInventoryPreviewsRotatesAndPlacesTheCurrentItem()
    {
        Restaurant();
        Stand(9, 7, 0f, 1f);
        ShopItemData first = Inventory.GetCurrentItem();
        Assert.Null(Preview());

        Keyboard.current[Key.I].Press();
        Frames(2);
        Assert.Equal(first.realPrefab.name + "_RuntimePreview", Preview().name);
        // Facing +z from (9, 7), the preview sits on the front cell (9, 8), at that cell's centre
        // and slightly above the floor.
        Assert.Equal(new Vector3(9.5f, 0.01f, 8.5f), Preview().transform.position);
        Assert.Equal("PreviewValid", PreviewTint());

        // R turns the preview a quarter turn. X and Z step to the next and previous item, so X
        // followed by Z comes back to the first one.
        Tap(Key.R);
        Assert.Equal(90f, Preview().transform.eulerAngles.y, 3);
        Tap(Key.X);
        Assert.NotSame(first, Inventory.GetCurrentItem());
        Tap(Key.Z);
        Assert.Same(first, Inventory.GetCurrentItem());

        // Facing -x from (5, 7) puts the preview on (4, 7), which is shown invalid; Space then
        // places nothing and the current item stays the same.
        Stand(5, 7, -1f, 0f);
        Assert.Equal("PreviewInvalid", PreviewTint());
        Tap(Key.Space);
        Assert.Null(At(RestaurantScene.Grid, 4, 7, PlacementSurfaceType.Floor));
        Assert.Same(first, Inventory.GetCurrentItem());

        Stand(9, 7, 0f, 1f);
        Tap(Key.Space);
        // The placed piece keeps the 90-degree turn given to the preview, and the inventory moves
        // on to another current item after the placement.
        PlaceableObject placed = At(RestaurantScene.Grid, 9, 8, PlacementSurfaceType.Floor);
        Assert.Equal(first.id, placed.itemId);
        Assert.Equal(90f, placed.rotationY);
        Assert.NotSame(first, Inventory.GetCurrentItem());

        Keyboard.current[Key.I].Release();
        Frames(2);
        Assert.Null(Preview());
    }

    [Theory]
    [InlineData("3,6", "3,6", true)]      // in front
    [InlineData("3,7", "3,7", true)]      // one further ahead
    [InlineData("4,6 2,6", "4,6", true)]  // beside the front cell: its right, (1, 0) of a north facing, first
    [InlineData("4,7", "4,7", true)]      // ahead and to the side
    [InlineData("2,5", "3,6", false)]     // none around: the front cell, shown invalid
    public void CounterTopPreview_GoesToTheFirstSupportedCellAroundTheFront(string counters, string target, bool valid)
    {
        Restaurant();
        GridManager grid = RestaurantScene.Grid;
        // Each "x,y" entry puts a counter on that cell, so a case can set up zero, one or two
        // supports around the player.
        foreach (string cell in counters.Split(' '))
        {
            int[] xy = cell.Split(',').Select(int.Parse).ToArray();
            Assert.True(grid.PlaceObject(grid.shopDatabase.GetById("counter"), new Vector2Int(xy[0], xy[1]), Quaternion.identity));
        }
        // Facing north from (3, 5), the front cell is (3, 6).
        Stand(3, 5, 0f, 1f);

        Keyboard.current[Key.I].Press();
        // One Z tap from the first inventory item lands on plate_stack, a counter-top item, whose
        // preview then looks for a supported cell.
        Tap(Key.Z);
        Assert.Equal("plate_stack", Inventory.GetCurrentItem().id);
        // The preview's world position is turned back into a cell, so the check does not depend on
        // how high the preview floats.
        Vector2Int shown = grid.WorldToCell(Preview().transform.position);

        Assert.Equal(target, shown.x + "," + shown.y);
        Assert.Equal(valid ? "PreviewValid" : "PreviewInvalid", PreviewTint());
    }

    [Fact]
    public void PickUp_HoldingInteractFillsThePromptThenReturnsThePieceToTheInventory()
    {
        Restaurant();
        // Facing -x from (1, 8), the front cell is (0, 8), where the restaurant scene has a
        // counter with a cutting board on top.
        Stand(1, 8, -1f, 0f);
        Assert.Equal(0f, PickUpFill());

        Keyboard.current[Key.E].Press();
        Seconds(0.35f);
        // A fill near 0.5 after 0.35 s means a full pick-up takes about 0.7 s; the 0.75 s total
        // below completes it.
        Assert.InRange(PickUpFill(), 0.45f, 0.55f);
        Seconds(0.4f);
        Keyboard.current[Key.E].Release();
        Frames();

        // Only the top item is taken: the board goes, and the counter beneath stays.
        Assert.Null(At(RestaurantScene.Grid, 0, 8, PlacementSurfaceType.CounterTop));
        Assert.Equal("counter", At(RestaurantScene.Grid, 0, 8, PlacementSurfaceType.Floor).itemId);
        // The taken board is back in the inventory and is reached with one Z tap.
        Tap(Key.Z);
        Assert.Equal("cutting_board", Inventory.GetCurrentItem().id);
    }

    [Theory]
    [InlineData("release")]
    [InlineData("turn away")]
    public void PickUp_CancelledByReleasingOrTurningAway(string how)
    {
        Restaurant();
        Stand(1, 8, -1f, 0f);
        Keyboard.current[Key.E].Press();
        Seconds(0.5f);
        if (how == "release")
            Keyboard.current[Key.E].Release();
        else
            Stand(1, 8, 0f, 1f);
        Frames();
        Stand(1, 8, -1f, 0f);
        // After facing the counter again for another 0.5 s, the board is still there and the fill
        // is 0, so the earlier progress did not carry over, even though E is still held in the
        // turn-away case.
        Seconds(0.5f);

        Assert.NotNull(At(RestaurantScene.Grid, 0, 8, PlacementSurfaceType.CounterTop));
        Assert.Equal(0f, PickUpFill());
    }

    private static string Layout()
    {
        // Active placed pieces, minus any preview, become "id cell rotation surface" entries in
        // ordinal order. This lets two scenes be compared regardless of the order in which objects
        // are found.
        return string.Join(" | ", UnityEngine.Object.FindObjectsByType<PlaceableObject>(FindObjectsSortMode.None)
            .Where(p => p.gameObject.activeInHierarchy && !p.name.EndsWith("_RuntimePreview"))
            .Select(p => p.itemId + " " + p.gridPosition + " " + p.rotationY + " " + p.placedSurface)
            .OrderBy(t => t, StringComparer.Ordinal));
    }

    private static PlacedObjectSaveData Saved(string id, int x, int y, float rotationY = 0f)
    {
        return new PlacedObjectSaveData { itemId = id, x = x, y = y, rotationY = rotationY };
    }

    [Fact]
    public void Save_SavedLayoutComesBackOnTheNextStartAndResetClearsIt()
    {
        Restaurant();
        GridManager grid = RestaurantScene.Grid;
        // The plant is placed on dining-room floor at (9, 8), and the board is removed from the
        // counter at (0, 8); both changes must survive a save and a restart.
        Assert.True(grid.PlaceObject(grid.shopDatabase.GetById("plant"), new Vector2Int(9, 8), Quaternion.Euler(0f, 90f, 0f)));
        ShopItemData back;
        Assert.True(grid.TryPickUpPlacedObject(At(grid, 0, 8, PlacementSurfaceType.CounterTop), out back));
        // This frame lets the destroyed board drop out of the scene before the save and before
        // Layout is taken.
        Frames();
        SaveGameManager.Instance.SaveGame();
        string saved = Layout();
        Assert.Contains("plant (9, 8) 90 Floor", saved);

        // The engine is reset and the scene rebuilt. An identical layout shows that the saved
        // pieces replace the scene's defaults, since the board stays gone.
        EngineLoop.Reset();
        Restaurant();
        Assert.Equal(saved, Layout());

        // Once the save file is reset, the layout is empty and no save data can be loaded.
        UnityEngine.Object.FindFirstObjectByType<PlacementSaveManager>().ResetSaveFile();
        Frames();
        Assert.Equal("", Layout());
        SaveGameData none;
        Assert.False(SaveGameManager.TryLoadData(out none));
    }

    [Fact]
    public void Load_PlacesFloorPiecesBeforeCounterTopItemsAndSkipsUnknownIds()
    {
        Restaurant();
        // The list deliberately puts the board before its counter, adds the unknown id "mystery",
        // and gives the counter a 87-degree rotation.
        SaveGameManager.Instance.SaveGame(new List<PlacedObjectSaveData>
        {
            Saved("cutting_board", 3, 3), Saved("mystery", 4, 4), Saved("counter", 3, 3, 87f), Saved("plant", 9, 8, 180f)
        });
        UnityEngine.Object.FindFirstObjectByType<PlacementSaveManager>().LoadPlacedObjects();
        Frames();

        // The loaded layout has only these three entries. The board still lands on the counter,
        // the unknown id is dropped, and 87 degrees is snapped to 90.
        Assert.Equal("counter (3, 3) 90 Floor | cutting_board (3, 3) 0 CounterTop | plant (9, 8) 180 Floor", Layout());
    }

    // ---------------------------------------------------------------- opening for service

    private static T Part<T>(string name) where T : Component
    {
        // Scene parts are looked up by object name, and the first match wins.
        return UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
            .First(t => t.name == name).GetComponent<T>();
    }

    private static PlayerInputMode InputMap()
    {
        // The input mode has no public getter here, so reflection reads GameModeManager's private
        // inputReader field and takes its LastPlayerInputMode.
        InputReader reader = (InputReader)typeof(GameModeManager)
            .GetField("inputReader", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(GameModeManager.Instance);
        return reader.LastPlayerInputMode;
    }

    [Fact]
    public void Opening_HoldingInteractInTheEntranceOpensTheDoorsAndStartsService()
    {
        Restaurant();
        List<GameMode> changes = new List<GameMode>();
        GameModeManager.Instance.OnModeChanged += changes.Add;
        // Standing at (11, 5) facing +x puts the player in the entrance area used for opening.
        Stand(11, 5, 1f, 0f);
        Frames(2);

        // A 0.8 s hold is too short and leaves preparation on. The separate 1.1 s hold that
        // follows opens the restaurant, and the extra 0.5 s lets the doors reach their open
        // positions.
        Hold(Key.E, 0.8f);
        Assert.Equal(GameMode.Preparation, GameModeManager.Instance.CurrentMode);
        Hold(Key.E, 1.1f);
        Seconds(0.5f);

        // Exactly one mode change, to Service, is raised.
        Assert.Equal(new[] { GameMode.Service }, changes);
        Assert.Equal(-0.7f, Part<Transform>("LeftDoor").localPosition.x, 3);
        Assert.Equal(1.7f, Part<Transform>("RightDoor").localPosition.x, 3);
        Assert.False(Part<Renderer>("ClosedSign").enabled);
        Assert.False(RestaurantScene.Grid.preparationMode);
        // Service swaps the grid renderer's material from "FloorGrid" back to "Floor" and switches
        // the input map to Gameplay.
        Assert.Equal("Floor", RestaurantScene.Grid.GetComponent<Renderer>().material.name);
        Assert.Equal(PlayerInputMode.Gameplay, InputMap());
    }

    [Theory]
    [InlineData("walk out")]
    [InlineData("hold outside")]
    public void Opening_NeedsTheWholeHoldInsideTheEntrance(string how)
    {
        Restaurant();
        // In the "hold outside" case the player stands at (9, 5), outside the entrance, for the
        // whole hold.
        Stand(how == "hold outside" ? 9 : 11, 5, 1f, 0f);
        Frames(2);
        Keyboard.current[Key.E].Press();
        Seconds(0.6f);
        if (how == "walk out")
        {
            // Leaving the entrance after 0.6 s and coming back for 1 s more is not enough to open.
            // Only an unbroken hold inside the entrance counts.
            Stand(9, 5, 1f, 0f);
            Frames(2);
            Stand(11, 5, 1f, 0f);
        }
        Seconds(1f);

        Assert.Equal(GameMode.Preparation, GameModeManager.Instance.CurrentMode);
        Assert.True(Part<Renderer>("ClosedSign").enabled);
    }

    [Fact]
    public void OpenButton_StartsServiceOnceAndToggleGoesBackToPreparation()
    {
        Restaurant();
        List<GameMode> changes = new List<GameMode>();
        GameModeManager.Instance.OnModeChanged += changes.Add;

        RestaurantScene.Buttons["OpenButton"].onClick.Invoke();
        // The second click raises no second change, as the change list checked below shows.
        RestaurantScene.Buttons["OpenButton"].onClick.Invoke();
        Assert.Equal(GameMode.Service, GameModeManager.Instance.CurrentMode);
        Assert.Equal(PlayerInputMode.Gameplay, InputMap());

        // Toggling from Service returns to Preparation: the grid goes back to preparation mode
        // with the "FloorGrid" material, and the input map switches to BuildMode.
        GameModeManager.Instance.ToggleMode();
        Assert.Equal(new[] { GameMode.Service, GameMode.Preparation }, changes);
        Assert.True(RestaurantScene.Grid.preparationMode);
        Assert.Equal("FloorGrid", RestaurantScene.Grid.GetComponent<Renderer>().material.name);
        Assert.Equal(PlayerInputMode.BuildMode, InputMap());
    }

    // ---------------------------------------------------------------- decorations become kitchen items

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Converter_ServiceTurnsTheDecorationIntoItsKitchenItemOnTheCounterBelow(bool counterBusy)
    {
        Restaurant();
        GridManager grid = RestaurantScene.Grid;
        Assert.True(grid.PlaceObject(grid.shopDatabase.GetById("counter"), new Vector2Int(3, 2), Quaternion.identity));
        // The plate_stack decoration goes on top of the counter at (3, 2); opening for service
        // will turn it into the counter's kitchen item.
        Assert.True(grid.PlaceObject(grid.shopDatabase.GetById("plate_stack"), new Vector2Int(3, 2), Quaternion.identity));
        PlaceableObject counter = At(grid, 3, 2, PlacementSurfaceType.Floor);
        CounterRuntimeStorage storage = counter.GetComponent<CounterRuntimeStorage>();
        GameObject lettuce = new GameObject("Lettuce");
        if (counterBusy)
            storage.TrySetObject(lettuce);

        RestaurantScene.Buttons["OpenButton"].onClick.Invoke();
        Frames();

        // When the counter is busy, the decoration and its top-layer occupancy stay in place;
        // otherwise both are gone.
        Assert.Equal(counterBusy, At(grid, 3, 2, PlacementSurfaceType.CounterTop) != null);
        Assert.Equal(counterBusy, grid.cells[new Vector2Int(3, 2)].topOccupied);
        // The scene's own cutting board at (0, 8) stays a counter-top decoration in both cases.
        Assert.Equal("cutting_board", At(grid, 0, 8, PlacementSurfaceType.CounterTop).itemId);
        if (counterBusy)
        {
            Assert.Same(lettuce, storage.CurrentObject);
            // No KitchenItemInstance may be created under a busy counter.
            Assert.Empty(counter.GetComponentsInChildren<KitchenItemInstance>(true));
            return;
        }
        KitchenItemInstance dish = storage.CurrentObject.GetComponent<KitchenItemInstance>();
        Assert.Equal("dish", dish.ItemData.id);
        Assert.Same(counter.transform, dish.transform.parent);
        // The dish is a child of the counter and sits at the cell centre (3.5, 2.5) at height 1,
        // offset by the item's counterLocalPosition.
        Assert.Equal(new Vector3(3.5f, 1f, 2.5f) + dish.ItemData.counterLocalPosition, dish.transform.position);
    }
}
