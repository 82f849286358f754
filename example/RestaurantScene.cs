using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The gameplay scene "BurgerRestaurant", built in code as Unity's scene file would hold it: the
/// managers, the grid with a kitchen and a dining room, the entrance and exit, the player, the
/// camera and the UI, each component's serialized fields set by name, each Button wired to its
/// manager. The starting kitchen is placed on the grid as a saved layout would be.
///
/// Layout (one world unit a cell, x east, z north): kitchen x 0..6, dining room x 6..12, z 0..10.
/// Kitchen stations stand on cells (0, y): sink 0, stove 2, dish rack 4, patty crate 5, lettuce
/// crate 6, plain counter 7 (a pan on it, a kept tool: a piece in build mode, a kitchen item in
/// service), counter with cutting board 8, trash 9; a glass wall stands on the trash's east side.
/// The table is on cell (8, 5), its seat north of it. The player starts on cell (3, 5) facing
/// north, with a plant, a counter and a plate stack (a countertop decoration that becomes a clean
/// dish when service opens) to place. The entrance trigger is on cell (11, 5); customers spawn at
/// x 14.5 and leave through the exit trigger at (14.5, 2.5).
///
/// The menu has one dish, a salad: a lettuce from the crate (10), chopped on the cutting board,
/// plated at the dish rack on a clean dish, served for 50 (plus the good-service bonus); trashing
/// a salad leaves its dish; a clean dish held at the lettuce crate becomes a lettuce plate. Off the
/// menu: a patty (5) cooks on the stove in 2 s and burns 3 s later; a clean dish used on a cooked
/// patty makes a burger, a chopped lettuce and a cooked patty combine into a patty salad.
/// </summary>
public static class RestaurantScene
{
    public const string GameplayScene = "BurgerRestaurant";
    public const string MenuScene = "MainMenu";

    /// <summary>The player of the last built scene.</summary>
    public static GameObject Player { get; private set; }

    public static GridManager Grid { get; private set; }

    /// <summary>HUD and summary texts of the last built scene, by object name.</summary>
    public static readonly Dictionary<string, TMP_Text> Texts = new Dictionary<string, TMP_Text>();

    /// <summary>UI buttons of the last built scene, by object name.</summary>
    public static readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();

    private static List<GameObject> roots;

    /// <summary>Registers the gameplay scene and an empty main menu with the stand-in.</summary>
    public static void Register()
    {
        SceneManager.RegisterScene(GameplayScene, Build);
        SceneManager.RegisterScene(MenuScene, () => { });
    }

    /// <summary>
    /// Builds the gameplay scene in the active scene. Objects are made inactive, filled, then
    /// activated in order, so every Awake and OnEnable sees its fields set, as on a scene load.
    /// </summary>
    public static void Build()
    {
        roots = new List<GameObject>();
        Texts.Clear();
        Buttons.Clear();

        // Data assets: the salad chain and the patty chain.
        KitchenItemData lettuce = Item("lettuce", "Lettuce");
        KitchenItemData chopped = Item("chopped_lettuce", "Chopped Lettuce");
        KitchenItemData dish = Item("dish", "Clean Dish");
        KitchenItemData dirtyDish = Item("dirty_dish", "Dirty Dish");
        KitchenItemData salad = Item("salad", "Salad", "trashResultItem", dish);
        KitchenGameplaySupportType[] counterOrStove = { KitchenGameplaySupportType.Counter, KitchenGameplaySupportType.Stove };
        KitchenItemData patty = Item("patty", "Patty", "validGameplaySupports", counterOrStove);
        KitchenItemData cookedPatty = Item("cooked_patty", "Cooked Patty", "validGameplaySupports", counterOrStove);
        KitchenItemData burntPatty = Item("burnt_patty", "Burnt Patty", "validGameplaySupports", counterOrStove);
        KitchenItemData burger = Item("burger", "Burger");
        KitchenItemData pattySalad = Item("patty_salad", "Patty Salad", "validGameplaySupports", counterOrStove);
        KitchenItemData lettucePlate = Item("lettuce_plate", "Lettuce Plate");
        KitchenItemData pan = Item("pan", "Pan", "validGameplaySupports", counterOrStove, "canBeTrashed", false);
        KitchenDatabase kitchenDb = Asset<KitchenDatabase>("items", new[]
            { lettuce, chopped, dish, dirtyDish, salad, patty, cookedPatty, burntPatty, burger, pattySalad, lettucePlate, pan });
        MenuItemData saladMenu = Asset<MenuItemData>("itemName", "Salad", "icon", new Sprite("SaladIcon"),
            "requiredKitchenItem", salad, "rewardMoney", 50);
        MenuDatabase menuDb = Asset<MenuDatabase>("menuItems", new[] { saladMenu });
        InputReader input = ScriptableObject.CreateInstance<InputReader>();
        InputIconEntry holdIcon = Fill(new InputIconEntry(), "actionType", InputActionIconType.HoldInteract,
            "keyboardMouseIcon", new Sprite("KeyE"), "playStationIcon", new Sprite("Square"), "xboxIcon", new Sprite("X"));
        InputIconSet icons = Asset<InputIconSet>("icons", new[] { holdIcon });

        // Furniture prefabs and their shop entries.
        GameObject counterPrefab = GameObject.CreatePrefab("Counter");
        Add<CounterRuntimeStorage>(counterPrefab);
        Add<KitchenObjectSupport>(counterPrefab, "supportType", KitchenSupportType.Counter);
        GameObject boardPrefab = GameObject.CreatePrefab("CuttingBoard");
        Add<CuttingStation>(boardPrefab, "cuttingDuration", 1.5f, "debugLogs", true,
            "recipes", new[] { new CuttingRecipe { inputItem = lettuce, resultItem = chopped } });
        GameObject rackPrefab = GameObject.CreatePrefab("DishRack");
        Add<DishRackStation>(rackPrefab, "dishPrefab", dish.prefab, "dishItemData", dish, "maxDishCount", 3,
            "currentDishCount", 3, "debugLogs", true,
            "heldItemRecipes", new[] { new DishRackHeldItemRecipe { requiredHandItem = chopped, resultItem = salad } });
        GameObject stovePrefab = GameObject.CreatePrefab("Stove");
        Add<KitchenGameplaySupport>(stovePrefab, "supportType", KitchenGameplaySupportType.Stove);
        Add<StoveCookingStation>(stovePrefab, "recipeDatabase", Asset<StoveCookingRecipeDatabase>("recipes", new[]
            {
                Asset<StoveCookingRecipeData>("inputItem", patty, "resultItem", cookedPatty, "cookingTime", 2f,
                    "visualMode", StoveRecipeVisualMode.ProgressBar, "cookingLoopSound", new AudioClip("FryingLoop"),
                    "fryingParticlesPrefab", Particles("FryingParticles")),
                Asset<StoveCookingRecipeData>("inputItem", cookedPatty, "resultItem", burntPatty, "cookingTime", 3f,
                    "visualMode", StoveRecipeVisualMode.WarningOnly, "smokeParticlesPrefab", Particles("SmokeParticles"))
            }),
            "progressBar", Bar<WorldProgressBar>(stovePrefab.transform, "ProgressBar"),
            "warningVisual", Child(stovePrefab.transform, "Warning", new Vector3(0f, 2f, 0f)));
        GameObject sinkPrefab = GameObject.CreatePrefab("Sink");
        Add<SinkStation>(sinkPrefab, "dirtyDishItemData", dirtyDish, "cleanDishItemData", dish, "washDuration", 1f);
        GameObject trashPrefab = GameObject.CreatePrefab("Trash");
        Add<TrashStation>(trashPrefab);
        GameObject tablePrefab = TablePrefab(dirtyDish);

        ShopItemData plant = Shop("plant", "Plant", Decoration("Plant", "Leaves"), GridZoneType.DiningRoom);
        ShopItemData counter = Shop("counter", "Counter", counterPrefab, GridZoneType.Kitchen,
            "canHoldObjects", true, "holdObjectHeight", 1f);
        ShopItemData plateStack = Shop("plate_stack", "Plate Stack", Decoration("PlateStack", "Porcelain"), GridZoneType.Kitchen,
            "allowedSurface", PlacementSurfaceType.CounterTop, "validSupports", new[] { KitchenSupportType.Counter });
        ShopDatabase shopDb = Asset<ShopDatabase>("items", new[]
        {
            counter,
            Shop("cutting_board", "Cutting Board", boardPrefab, GridZoneType.Kitchen,
                "allowedSurface", PlacementSurfaceType.CounterTop, "validSupports", new[] { KitchenSupportType.Counter },
                "isGameplayMovable", true),
            Shop("lettuce_crate", "Lettuce Crate", Crate("LettuceCrate", lettuce, 10, "heldItemRecipes",
                new[] { Nested<IngredientStation>("HeldItemRecipe", "inputItem", dish, "resultItem", lettucePlate) }),
                GridZoneType.Kitchen),
            Shop("patty_crate", "Patty Crate", Crate("PattyCrate", patty, 5), GridZoneType.Kitchen),
            Shop("dish_rack", "Dish Rack", rackPrefab, GridZoneType.Kitchen),
            Shop("stove", "Stove", stovePrefab, GridZoneType.Kitchen),
            Shop("sink", "Sink", sinkPrefab, GridZoneType.Kitchen),
            Shop("trash", "Trash", trashPrefab, GridZoneType.Kitchen),
            Shop("table", "Table", tablePrefab, GridZoneType.DiningRoom),
            plant,
            plateStack,
            Shop("pan", "Pan", Decoration("PanPiece", "Steel"), GridZoneType.Kitchen,
                "allowedSurface", PlacementSurfaceType.CounterTop, "validSupports", new[] { KitchenSupportType.Counter },
                "isGameplayMovable", true)
        });

        // Customers and their queue bubble.
        GameObject customerPrefab = GameObject.CreatePrefab("Customer");
        Box(customerPrefab, new Vector3(0.5f, 2f, 0.5f));
        GameObject bubble = Child(customerPrefab.transform, "OrderBubble");
        GameObject bubbleRoot = Child(bubble.transform, "Bubble");
        Add<CustomerOrderBubbleUI>(bubble, "rootObject", bubbleRoot, "orderIconImage", Add<Image>(bubbleRoot));
        Add<CustomerController>(customerPrefab);
        GameObject patiencePrefab = GameObject.CreatePrefab("QueuePatienceUI");
        CustomerQueuePatienceUI queuePatience = Add<CustomerQueuePatienceUI>(patiencePrefab,
            "patienceBar", Bar<PatienceBar>(patiencePrefab.transform, "PatienceBar"));

        // The floor: two zone surfaces, then the grid that reads them.
        Zone("KitchenFloor", GridZoneType.Kitchen, new Vector3(3f, 0f, 5f));
        Zone("DiningFloor", GridZoneType.DiningRoom, new Vector3(9f, 0f, 5f));
        GameObject gridObject = Root("GridManager", Vector3.zero);
        Grid = Add<GridManager>(gridObject, "shopDatabase", shopDb, "width", 12, "height", 10,
            "floorRenderer", Add<Renderer>(gridObject), "matFloor", new Material("Floor"),
            "matFloorGrid", new Material("FloorGrid"));

        // Managers.
        Add<GameInputManager>(Root("GameInputManager"), "inputIconSet", icons);
        Add<AudioManager>(Root("AudioManager"), "menuMusic", new AudioClip("MenuMusic"),
            "gameplayMusic", new AudioClip("GameplayMusic"), "gameplayRushMusic", new AudioClip("RushMusic"),
            "buttonClickSound", new AudioClip("Click"));
        Add<GameModeManager>(Root("GameModeManager"), "gridManager", Grid, "inputReader", input);
        Add<EventSystem>(Root("EventSystem"));
        GameObject canvas = Root("Canvas");
        GameObject hud = Child(canvas.transform, "GameplayUI");
        Add<CurrencyManager>(Root("CurrencyManager"), "startingMoney", 100, "textCashTargets", new[] { Text(hud, "CashText") });
        DayProgressManager dayProgress = Add<DayProgressManager>(Root("DayProgressManager"), "dayText", Text(hud, "DayText"));
        PlacementSaveManager placementSave = Add<PlacementSaveManager>(Root("PlacementSaveManager"),
            "gridManager", Grid, "shopDatabase", shopDb);
        SaveGameManager saveGame = Add<SaveGameManager>(Root("SaveGameManager"), "placementSaveManager", placementSave);
        Add<ServiceKitchenItemConverter>(Root("ServiceKitchenItemConverter"), "gridManager", Grid,
            "replaceItemDatabase", Asset<ReplaceItemDatabase>("recipes", new[]
                { Asset<ReplaceItemRecipeData>("placeableId", "plate_stack", "resultKitchenItem", dish),
                  Asset<ReplaceItemRecipeData>("placeableId", "pan", "resultKitchenItem", pan) }));

        // The player.
        Player = Root("Player", new Vector3(3.5f, 0f, 5.5f));
        Player.tag = "Player";
        Add<Rigidbody>(Player);
        Box(Player, new Vector3(0.5f, 2f, 0.5f));
        PlayerCarryController carry = Add<PlayerCarryController>(Player,
            "holdPoint", Child(Player.transform, "HoldPoint", new Vector3(0f, 1f, 0.5f)).transform, "kitchenDatabase", kitchenDb);
        Add<PlayerMovement>(Player, "inputReader", input, "carryController", carry,
            "walkLoopSound", new AudioClip("Footsteps"), "dashSound", new AudioClip("DashWhoosh"),
            "dashDustRoot", Particles("DashDust", Player.transform));
        PlayerGridDetector detector = Add<PlayerGridDetector>(Player, "grid", Grid);
        GameObject tapPrompt = Child(Player.transform, "TapPrompt", new Vector3(0f, 2.5f, 0f));
        HoldPromptUI holdPrompt = Prompt(Player.transform, "HoldPrompt");
        Add<PlayerObserverInteractor>(Player, "inputReader", input, "gridManager", Grid, "carryController", carry,
            "combinationDatabase", Asset<KitchenCombinationDatabase>("recipes", new[]
                { Asset<KitchenCombinationRecipeData>("inputA", chopped, "inputB", cookedPatty, "result", pattySalad) }),
            "platingRecipeDatabase", Asset<PlatingRecipeDatabase>("recipes", new[]
                { Asset<PlatingRecipeData>("requiredHandItem", dish, "requiredSupportItem", cookedPatty, "resultHandItem", burger) }),
            "tapPromptObject", tapPrompt, "tapPromptUI", Add<TapPromptUI>(tapPrompt),
            "holdPromptObject", holdPrompt.gameObject, "holdPromptUI", holdPrompt);
        PlacementInventory inventory = Add<PlacementInventory>(Player, "shopDatabase", shopDb, "inputReader", input,
            "items", new[] { One(plant), One(counter), One(plateStack) });
        GameObject inventoryObject = Child(canvas.transform, "Inventory");
        GameObject inventoryPanel = Child(inventoryObject.transform, "InventoryPanel");
        InventoryUIController inventoryUI = Add<InventoryUIController>(inventoryObject, "inputReader", input,
            "inventory", inventory, "panelRoot", inventoryPanel, "itemNameText", Text(inventoryPanel, "ItemNameText"),
            "itemIconImage", Add<Image>(Child(inventoryPanel.transform, "ItemIcon")));
        HoldPromptUI pickUpPrompt = Prompt(Player.transform, "PickUpPrompt");
        Add<PlacementController>(Player, "grid", Grid, "playerGridDetector", detector, "inventory", inventory,
            "inventoryUI", inventoryUI, "inputReader", input, "validMaterial", new Material("PreviewValid"),
            "invalidMaterial", new Material("PreviewInvalid"), "pickUpHoldPromptObject", pickUpPrompt.gameObject,
            "pickUpHoldPromptUI", pickUpPrompt);
        Set(placementSave, "placementInventory", inventory);
        PlayerSpawnManager spawns = Add<PlayerSpawnManager>(Root("PlayerSpawnManager"), "gridManager", Grid,
            "players", new[] { Player.transform }, "spawnCells", new[] { new Vector2Int(3, 5) });
        Add<CameraFollowGroup>(Root("Main Camera"), "targets", new[] { Player.transform });

        // The entrance: hold interact inside to open; the HUD button opens it too.
        GameObject entrance = Root("Entrance", new Vector3(11.5f, 0f, 5.5f));
        Box(entrance, new Vector3(1f, 2f, 1f), true);
        GameObject closedSign = Child(entrance.transform, "ClosedSign", new Vector3(0f, 2f, 0f));
        Add<Renderer>(closedSign);
        Add<EntranceServiceTrigger>(entrance, "inputReader", input, "holdDuration", 1f,
            "holdPromptUI", Prompt(entrance.transform, "HoldPrompt"),
            "leftDoor", Child(entrance.transform, "LeftDoor", new Vector3(0.5f, 0f, -0.5f)).transform,
            "rightDoor", Child(entrance.transform, "RightDoor", new Vector3(0.5f, 0f, 0.5f)).transform,
            "objectsToHideOnService", new[] { closedSign }, "debugLogs", true);
        EntranceOpenButton openButton = Add<EntranceOpenButton>(entrance);
        Btn(hud, "OpenButton", openButton.PressButton);

        // A glass wall on the trash's east side: nothing on its far side can be reached through it.
        GameObject glassWall = Root("GlassWall", new Vector3(1f, 0f, 9.5f));
        Box(glassWall, new Vector3(0.1f, 2f, 1f));
        Add<InteractionBlocker>(glassWall);

        // The exit, which is also where leaving customers walk to.
        GameObject exit = Root("Exit", new Vector3(14.5f, 0f, 2.5f));
        Box(exit, new Vector3(2f, 2f, 2f), true);
        Add<CustomerExitTrigger>(exit);

        // Customers queue for the table and leave through the exit.
        TableManager tables = Add<TableManager>(Root("TableManager"));
        GameObject queueObject = Root("CustomerQueue", new Vector3(12.5f, 0f, 5.5f));
        CustomerQueue queue = Add<CustomerQueue>(queueObject, "tableManager", tables, "leavePoint", exit.transform,
            "queueSlots", Points(queueObject.transform, new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f),
                new Vector3(1f, 0f, 0f), new Vector3(1f, 0f, 1f)), "queuePatiencePrefab", queuePatience);

        // The day timer and its summary.
        GameObject summaryRoot = Child(canvas.transform, "DaySummary");
        GameObject panel = Child(summaryRoot.transform, "Panel");
        GameObject exitConfirm = Child(summaryRoot.transform, "ExitConfirm");
        DaySummaryManager summary = Add<DaySummaryManager>(Root("DaySummaryManager"),
            "summaryRoot", summaryRoot, "panelRoot", panel, "exitConfirmRoot", exitConfirm, "gameplayUI", hud,
            "soldText", Text(panel, "SoldText"), "bonusText", Text(panel, "BonusText"), "spentText", Text(panel, "SpentText"),
            "netText", Text(panel, "NetText"), "servedCustomersText", Text(panel, "ServedText"),
            "lostCustomersText", Text(panel, "LostText"), "saveGameManager", saveGame, "dayProgressManager", dayProgress,
            "playerSpawnManager", spawns, "gridManager", Grid, "shopDatabase", shopDb,
            "entranceServiceTrigger", entrance.GetComponent<EntranceServiceTrigger>(),
            "playerCarryControllers", new[] { carry }, "debugLogs", true);
        Set(summary, "continueButton", Btn(panel, "ContinueButton", summary.ContinueToNextDay));
        Add<DefaultPanelSelection>(panel, "defaultSelectable", Buttons["ContinueButton"]);
        Set(summary, "resetButton", Btn(panel, "ResetButton", summary.RestartDay));
        Set(summary, "exitButton", Btn(panel, "ExitButton", summary.AskExitSave));
        Set(summary, "saveAndExitButton", Btn(exitConfirm, "SaveAndExitButton", summary.SaveAndExit));
        Set(summary, "exitWithoutSaveButton", Btn(exitConfirm, "ExitWithoutSaveButton", summary.ExitWithoutSaving));
        Set(summary, "cancelExitButton", Btn(exitConfirm, "CancelExitButton", summary.CancelExitConfirmation));
        Add<DefaultPanelSelection>(exitConfirm, "defaultSelectable", Buttons["CancelExitButton"]);
        DayTimerManager timer = Add<DayTimerManager>(Root("DayTimerManager"), "daySummaryManager", summary,
            "dayDuration", 30f, "debugLogs", true, "dayProgressFill", Add<Image>(Child(hud.transform, "DayProgressFill")),
            "dayProgressSlider", Add<Slider>(Child(hud.transform, "DayProgressSlider")), "dayTimeText", Text(hud, "DayTimeText"));
        // A short day: one group of one soon after opening, quick to order, then no more.
        GameObject spawnerObject = Root("CustomerSpawner", new Vector3(14.5f, 0f, 5.5f));
        Add<CustomerSpawner>(spawnerObject, "customerQueue", queue, "customerPrefabs", new[] { customerPrefab },
            "menuDatabase", menuDb, "leavePoint", exit.transform, "dayTimerManager", timer,
            "spawnSlots", Points(spawnerObject.transform, Vector3.zero, new Vector3(0f, 0f, 1f),
                new Vector3(1f, 0f, 0f), new Vector3(1f, 0f, 1f)),
            "minSpawnInterval", 60f, "maxSpawnInterval", 60f, "firstSpawnDelay", 1f, "firstGroupSize", 1,
            "minSecondsBeforeReadyToOrder", 1f, "maxSecondsBeforeReadyToOrder", 1f, "orderAttentionTime", 30f, "debugLogs", true);

        foreach (GameObject root in roots)
            root.SetActive(true);

        // The starting kitchen and dining room, placed as a saved layout is.
        placementSave.LoadPlacedObjects(new List<PlacedObjectSaveData>
        {
            Placed("sink", 0, 0), Placed("stove", 0, 2), Placed("dish_rack", 0, 4), Placed("patty_crate", 0, 5),
            Placed("lettuce_crate", 0, 6), Placed("counter", 0, 7), Placed("counter", 0, 8), Placed("trash", 0, 9),
            Placed("table", 8, 5), Placed("cutting_board", 0, 8), Placed("pan", 0, 7)
        });
    }

    /// <summary>
    /// Sets a field by name as a scene file does: public or private, declared on the type or a base
    /// class. Arrays and lists are converted to the field's collection type.
    /// </summary>
    public static void Set(object target, string fieldName, object value)
    {
        const BindingFlags flags =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(fieldName, flags);
            if (field == null)
                continue;
            field.SetValue(target, ConvertTo(value, field.FieldType));
            return;
        }
        throw new ArgumentException(target.GetType().Name + " has no field " + fieldName);
    }

    private static object ConvertTo(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value))
            return value;
        if (value is IEnumerable items && !(value is string))
        {
            Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
            foreach (object item in items)
                list.Add(item);
            if (!type.IsArray)
                return list;
            Array array = Array.CreateInstance(element, list.Count);
            list.CopyTo(array, 0);
            return array;
        }
        return Convert.ChangeType(value, type);
    }

    /// <summary>Sets name/value pairs on a target and returns it.</summary>
    private static T Fill<T>(T target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
            Set(target, (string)fields[i], fields[i + 1]);
        return target;
    }

    /// <summary>The object's component of type T (added when missing), with the given fields set.</summary>
    private static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        T component = go.GetComponent<T>();
        if (component == null)
            component = go.AddComponent<T>();
        return Fill(component, fields);
    }

    private static T Asset<T>(params object[] fields) where T : ScriptableObject
    {
        return Fill(ScriptableObject.CreateInstance<T>(), fields);
    }

    /// <summary>A kitchen item, with the given fields set, and its prefab, which carries the item's data.</summary>
    private static KitchenItemData Item(string id, string itemName, params object[] fields)
    {
        GameObject prefab = GameObject.CreatePrefab(itemName);
        KitchenItemData data = Asset<KitchenItemData>("id", id, "itemName", itemName, "prefab", prefab);
        data.name = id;
        Add<KitchenItemInstance>(prefab, "itemData", data);
        return Fill(data, fields);
    }

    /// <summary>An ingredient crate handing out the item for a cost, with further fields set.</summary>
    private static GameObject Crate(string name, KitchenItemData ingredient, int cost, params object[] fields)
    {
        GameObject crate = GameObject.CreatePrefab(name);
        Fill(Add<IngredientStation>(crate, "ingredientPrefab", ingredient.prefab, "ingredientCost", cost), fields);
        return crate;
    }

    /// <summary>An instance of a private nested serializable class of TOwner, with the given fields set.</summary>
    private static object Nested<TOwner>(string typeName, params object[] fields)
    {
        Type type = typeof(TOwner).GetNestedType(typeName, BindingFlags.NonPublic);
        return Fill(Activator.CreateInstance(type, true), fields);
    }

    /// <summary>A prefab that is only looks: a renderer with one material.</summary>
    private static GameObject Decoration(string name, string material)
    {
        GameObject decoration = GameObject.CreatePrefab(name);
        Add<Renderer>(decoration).material = new Material(material);
        return decoration;
    }

    /// <summary>A particle effect: a prefab, as a stove recipe spawns it, or a child of the parent given.</summary>
    private static GameObject Particles(string name, Transform parent = null)
    {
        GameObject effect = parent == null ? GameObject.CreatePrefab(name) : Child(parent, name);
        Add<ParticleSystem>(effect);
        return effect;
    }

    private static PlacementInventoryItem One(ShopItemData item)
    {
        return new PlacementInventoryItem { itemData = item, quantity = 1 };
    }

    /// <summary>A shop entry for a furniture prefab, which gets its PlaceableObject here.</summary>
    private static ShopItemData Shop(string id, string itemName, GameObject prefab, GridZoneType zone, params object[] fields)
    {
        Add<PlaceableObject>(prefab, "itemId", id);
        ShopItemData item = Asset<ShopItemData>("id", id, "itemName", itemName, "realPrefab", prefab, "allowedZone", zone);
        item.name = id;
        return Fill(item, fields);
    }

    private static PlacedObjectSaveData Placed(string id, int x, int y)
    {
        return new PlacedObjectSaveData { itemId = id, x = x, y = y };
    }

    /// <summary>The table: one seat north of it and one south, its order status and dirty dishes.</summary>
    private static GameObject TablePrefab(KitchenItemData dirtyDish)
    {
        GameObject table = GameObject.CreatePrefab("Table");
        GameObject status = Child(table.transform, "OrderStatus", new Vector3(0f, 2f, 0f));
        GameObject orderIcon = Child(status.transform, "OrderIcon");
        GameObject foodIcon = Child(status.transform, "FoodIcon");
        Add<TableStation>(table, "seatPoints", Points(table.transform, new Vector3(0f, 0f, 1f), new Vector3(0f, 0f, -1f)),
            "dirtyDishPrefab", dirtyDish.prefab, "dirtyDishItemData", dirtyDish, "orderStatusIndicator", status,
            "orderIcon", orderIcon, "foodIcon", foodIcon, "patienceBar", Bar<PatienceBar>(status.transform, "PatienceBar"),
            "orderIconBlink", Add<BlinkVisual>(orderIcon, "targetImage", Add<Image>(orderIcon)),
            "foodIconBlink", Add<BlinkVisual>(foodIcon, "targetImage", Add<Image>(foodIcon)));
        return table;
    }

    /// <summary>A box collider standing on the object's origin.</summary>
    private static void Box(GameObject go, Vector3 size, bool isTrigger = false)
    {
        BoxCollider box = Add<BoxCollider>(go);
        box.center = new Vector3(0f, size.y / 2f, 0f);
        box.size = size;
        box.isTrigger = isTrigger;
    }

    /// <summary>A floor area marking the cells under it with a zone, free to build on.</summary>
    private static void Zone(string name, GridZoneType zone, Vector3 center)
    {
        GameObject floor = Root(name, center);
        Add<Renderer>(floor).localBounds = new Bounds(Vector3.zero, new Vector3(6f, 0.1f, 10f));
        Add<ZoneSurface>(floor, "zoneType", zone, "blocked", false);
    }

    /// <summary>A scene root, inactive until the whole scene is filled.</summary>
    private static GameObject Root(string name, Vector3 position = default(Vector3))
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        roots.Add(go);
        return go;
    }

    /// <summary>A child object, parented before any component is added (prefab children stay prefab).</summary>
    private static GameObject Child(Transform parent, string name, Vector3 localPosition = default(Vector3))
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    private static Transform[] Points(Transform parent, params Vector3[] localPositions)
    {
        Transform[] points = new Transform[localPositions.Length];
        for (int i = 0; i < points.Length; i++)
            points[i] = Child(parent, "Point" + i, localPositions[i]).transform;
        return points;
    }

    /// <summary>A PatienceBar or WorldProgressBar with a fill image.</summary>
    private static T Bar<T>(Transform parent, string name) where T : Component
    {
        GameObject bar = Child(parent, name);
        return Add<T>(bar, "fillImage", Add<Image>(Child(bar.transform, "Fill")));
    }

    /// <summary>A hold prompt with its fill and its input icon.</summary>
    private static HoldPromptUI Prompt(Transform parent, string name)
    {
        GameObject prompt = Child(parent, name, new Vector3(0f, 2.5f, 0f));
        return Add<HoldPromptUI>(prompt, "fillImage", Add<Image>(Child(prompt.transform, "Fill")),
            "iconImage", Add<Image>(Child(prompt.transform, "Icon")));
    }

    private static TMP_Text Text(GameObject parent, string name)
    {
        TMP_Text text = Add<TMP_Text>(Child(parent.transform, name));
        Texts[name] = text;
        return text;
    }

    private static Button Btn(GameObject parent, string name, UnityAction onClick)
    {
        Button button = Add<Button>(Child(parent.transform, name));
        button.onClick.AddListener(onClick);
        Buttons[name] = button;
        return button;
    }
}
