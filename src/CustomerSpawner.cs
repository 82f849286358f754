/*
 * Periodically creates customer groups while spawning is allowed by game mode and the day timer,
 * builds each group at the spawn slots and hands it to the customer queue. Update adds frame time
 * to a timer and spawns when it reaches the current interval. With useFixedFirstSpawn, the first
 * spawn of each opening waits firstSpawnDelay and uses firstGroupSize, retrying until it succeeds;
 * after that intervals are drawn between the min and max settings. Whenever spawning is blocked
 * the flow state resets, so the fixed first spawn repeats on the next opening, and inspector
 * values are clamped once in Awake.
 */
using UnityEngine;

public class CustomerSpawner : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private CustomerQueue customerQueue;
    /// <summary>
    /// One prefab is picked at random per customer; its CustomerController is used, or one is added
    /// when the prefab lacks it.
    /// </summary>
    [SerializeField] private GameObject[] customerPrefabs;
    [SerializeField] private MenuDatabase menuDatabase;
    [SerializeField] private Transform leavePoint;
    [SerializeField] private DayTimerManager dayTimerManager;

    [Header("Spawn")]
    [SerializeField] private Transform[] spawnSlots;
    [SerializeField] private float minSpawnInterval = 8f;
    [SerializeField] private float maxSpawnInterval = 15f;
    [SerializeField] private int minGroupSize = 1;
    [SerializeField] private int maxGroupSize = 4;
    /// <summary>
    /// When true, spawning needs GameModeManager.Instance to exist and report service mode.
    /// </summary>
    [SerializeField] private bool spawnOnlyInServiceMode = true;

    [Header("Group Size Weights")]
    [SerializeField] private float groupSize1Weight = 60f;
    [SerializeField] private float groupSize2Weight = 30f;
    [SerializeField] private float groupSize3Weight = 8f;
    [SerializeField] private float groupSize4Weight = 2f;

    [Header("First Spawn")]
    [SerializeField] private bool useFixedFirstSpawn = true;
    [SerializeField] private float firstSpawnDelay = 2.5f;
    [SerializeField] private int firstGroupSize = 1;

    [Header("Customer Rotation")]
    [SerializeField] private Vector3 customerRotationOffset = Vector3.zero;

    [Header("Order Timing")]
    [SerializeField] private float minSecondsBeforeReadyToOrder = 3f;
    [SerializeField] private float maxSecondsBeforeReadyToOrder = 8f;

    [Header("Order Attention Patience")]
    [SerializeField] private float orderAttentionTime = 15f;

    [Range(0f, 1f)]
    [SerializeField] private float orderWarningThreshold = 0.3f;

    [Header("Food Wait Patience")]
    [SerializeField] private float foodGoodServiceTime = 20f;
    [SerializeField] private float foodNormalServiceTime = 20f;

    [Header("Serve Together")]
    [SerializeField] private float serveTogetherTime = 8f;

    [Header("Payment")]
    [SerializeField] private bool payWhenAllOrdersServed = true;
    [SerializeField] private float goodServiceBonusPercent = 20f;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = false;

    private float spawnTimer;
    private float currentSpawnInterval;

    /// <summary>
    /// Set on the first allowed frame and cleared on every blocked frame, so each new opening
    /// restarts the timer and the first-spawn logic.
    /// </summary>
    private bool spawnFlowStarted = false;
    private bool firstSpawnCompleted = false;

    private void Awake()
    {
        if (dayTimerManager == null)
            dayTimerManager = Object.FindFirstObjectByType<DayTimerManager>();

        ValidateValues();

        // Only a starting value; StartSpawnFlow sets the interval again on the first frame
        // spawning is allowed.
        currentSpawnInterval = useFixedFirstSpawn
            ? firstSpawnDelay
            : Random.Range(minSpawnInterval, maxSpawnInterval);
    }

    private void Update()
    {
        if (!CanSpawnByMode())
        {
            ResetSpawnFlowWhileClosed();
            return;
        }

        if (!HasBasicSpawnReferences())
            return;

        if (!spawnFlowStarted)
        {
            StartSpawnFlow();
        }

        spawnTimer += Time.deltaTime;

        if (spawnTimer < currentSpawnInterval)
            return;

        // If the first spawn fails (too few spawn slots or a full queue), the timer restarts but
        // the interval stays firstSpawnDelay, so it retries every firstSpawnDelay seconds until a
        // group is added.
        if (useFixedFirstSpawn && !firstSpawnCompleted)
        {
            bool firstSpawned = TrySpawnGroup(firstGroupSize);

            spawnTimer = 0f;

            if (firstSpawned)
            {
                firstSpawnCompleted = true;
                SetNextSpawnInterval();
            }

            return;
        }

        // Regular spawns reset the timer and draw the next interval before the attempt, so a
        // refused group is skipped rather than retried sooner.
        spawnTimer = 0f;
        SetNextSpawnInterval();

        TrySpawnGroup();
    }

    private bool CanSpawnByMode()
    {
        if (spawnOnlyInServiceMode)
        {
            if (GameModeManager.Instance == null)
                return false;

            if (!GameModeManager.Instance.IsServiceMode)
                return false;
        }

        // CanSpawnCustomers is checked only when a day timer was assigned or found; without one,
        // time of day does not limit spawning.
        if (dayTimerManager != null && !dayTimerManager.CanSpawnCustomers)
            return false;

        return true;
    }

    private void StartSpawnFlow()
    {
        spawnFlowStarted = true;
        spawnTimer = 0f;

        if (useFixedFirstSpawn)
        {
            firstSpawnCompleted = false;
            currentSpawnInterval = firstSpawnDelay;

            Log($"Primer grupo fijo en {firstSpawnDelay} segundos.");
        }
        else
        {
            firstSpawnCompleted = true;
            SetNextSpawnInterval();
        }
    }

    private void ResetSpawnFlowWhileClosed()
    {
        spawnFlowStarted = false;
        firstSpawnCompleted = false;
        spawnTimer = 0f;
    }

    private bool TrySpawnGroup(int forcedGroupSize = -1)
    {
        // A positive forced size is clamped to 1-4; 0 or less, the default, means a weighted
        // random size.
        int groupSize = forcedGroupSize > 0
            ? Mathf.Clamp(forcedGroupSize, 1, 4)
            : GetRandomGroupSizeWeighted();

        // Both checks run before anything is created, so a refused spawn leaves no objects behind.
        if (!HasEnoughSpawnSlots(groupSize))
        {
            Log($"No hay SpawnSlots suficientes para grupo de {groupSize}.");
            return false;
        }

        if (!customerQueue.CanAcceptGroup(groupSize))
        {
            Log($"Cola llena, no se genera grupo de {groupSize}.");
            return false;
        }

        // Empty parent that carries the CustomerGroup; customers are instantiated as its children,
        // so destroying it removes the whole group.
        GameObject groupObject = new GameObject($"CustomerGroup_{groupSize}");
        groupObject.transform.position = spawnSlots[0].position;
        groupObject.transform.rotation = spawnSlots[0].rotation;

        CustomerGroup group = groupObject.AddComponent<CustomerGroup>();

        group.SetPaymentSettings(
            payWhenAllOrdersServed,
            goodServiceBonusPercent
        );

        CustomerController[] customers = new CustomerController[groupSize];

        for (int i = 0; i < groupSize; i++)
        {
            GameObject prefab = GetRandomCustomerPrefab();

            // With a null prefab entry that customer's array element stays null while the group is
            // still built for groupSize customers.
            if (prefab == null)
                continue;

            Quaternion customerRotation = spawnSlots[i].rotation * Quaternion.Euler(customerRotationOffset);
            GameObject customerObject = Instantiate(
                prefab,
                spawnSlots[i].position,
                customerRotation,
                groupObject.transform
            );

            CustomerController customer = customerObject.GetComponent<CustomerController>();

            if (customer == null)
            {
                customer = customerObject.AddComponent<CustomerController>();
            }

            customers[i] = customer;
        }

        float readyToOrderTime = Random.Range(
            minSecondsBeforeReadyToOrder,
            maxSecondsBeforeReadyToOrder
        );

        group.Initialize(
            customers,
            menuDatabase,
            readyToOrderTime,
            orderAttentionTime,
            orderWarningThreshold,
            foodGoodServiceTime,
            foodNormalServiceTime,
            serveTogetherTime,
            leavePoint
        );

        // TryAddGroup checks capacity again; if it refuses, the freshly built group and all its
        // customers are destroyed.
        bool added = customerQueue.TryAddGroup(group);

        if (!added)
        {
            Destroy(groupObject);
            Log("No se pudo añadir grupo a la cola.");
            return false;
        }

        Log($"Grupo generado con {groupSize} clientes.");

        return true;
    }

    /// <summary>
    /// Cumulative weight draw. Example with sizes 1-4 and default weights: a draw of 75 passes 60
    /// at size 1 and falls under 90 at size 2, so 2 is returned.
    /// </summary>
    private int GetRandomGroupSizeWeighted()
    {
        float sum = 0f;

        for (int size = minGroupSize; size <= maxGroupSize; size++)
        {
            sum += GetWeightForGroupSize(size);
        }

        // All weights in range are zero, so a uniform draw is used; the +1 is needed because the
        // integer overload of Random.Range excludes its upper bound.
        if (sum <= 0f)
            return Random.Range(minGroupSize, maxGroupSize + 1);

        float random = Random.Range(0f, sum);
        float current = 0f;

        for (int size = minGroupSize; size <= maxGroupSize; size++)
        {
            current += GetWeightForGroupSize(size);

            if (random <= current)
                return size;
        }

        // Reached only if float rounding leaves the running total just below the drawn value.
        return minGroupSize;
    }

    /// <summary>
    /// Sizes outside 1-4 carry no weight and are never drawn by the weighted path.
    /// </summary>
    private float GetWeightForGroupSize(int size)
    {
        switch (size)
        {
            case 1: return groupSize1Weight;
            case 2: return groupSize2Weight;
            case 3: return groupSize3Weight;
            case 4: return groupSize4Weight;
            default: return 0f;
        }
    }

    private GameObject GetRandomCustomerPrefab()
    {
        if (customerPrefabs == null || customerPrefabs.Length == 0)
            return null;

        return customerPrefabs[Random.Range(0, customerPrefabs.Length)];
    }

    private void SetNextSpawnInterval()
    {
        currentSpawnInterval = Random.Range(minSpawnInterval, maxSpawnInterval);
    }

    private bool HasBasicSpawnReferences()
    {
        if (customerQueue == null)
            return false;

        if (customerPrefabs == null || customerPrefabs.Length == 0)
            return false;

        if (spawnSlots == null || spawnSlots.Length == 0)
            return false;

        if (spawnSlots[0] == null)
            return false;

        return true;
    }

    private bool HasEnoughSpawnSlots(int groupSize)
    {
        if (spawnSlots == null || spawnSlots.Length < groupSize)
            return false;

        for (int i = 0; i < groupSize; i++)
        {
            if (spawnSlots[i] == null)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Runs once in Awake, so later inspector edits are not re-clamped. Each max is raised to at
    /// least its min so Random.Range draws stay ordered, and time windows are kept positive.
    /// </summary>
    private void ValidateValues()
    {
        minSpawnInterval = Mathf.Max(0.1f, minSpawnInterval);
        maxSpawnInterval = Mathf.Max(minSpawnInterval, maxSpawnInterval);

        minGroupSize = Mathf.Clamp(minGroupSize, 1, 4);
        maxGroupSize = Mathf.Clamp(maxGroupSize, minGroupSize, 4);

        groupSize1Weight = Mathf.Max(0f, groupSize1Weight);
        groupSize2Weight = Mathf.Max(0f, groupSize2Weight);
        groupSize3Weight = Mathf.Max(0f, groupSize3Weight);
        groupSize4Weight = Mathf.Max(0f, groupSize4Weight);

        firstSpawnDelay = Mathf.Max(0.1f, firstSpawnDelay);
        firstGroupSize = Mathf.Clamp(firstGroupSize, 1, 4);

        minSecondsBeforeReadyToOrder = Mathf.Max(0f, minSecondsBeforeReadyToOrder);
        maxSecondsBeforeReadyToOrder = Mathf.Max(minSecondsBeforeReadyToOrder, maxSecondsBeforeReadyToOrder);

        orderAttentionTime = Mathf.Max(0.1f, orderAttentionTime);
        orderWarningThreshold = Mathf.Clamp01(orderWarningThreshold);

        foodGoodServiceTime = Mathf.Max(0.1f, foodGoodServiceTime);
        foodNormalServiceTime = Mathf.Max(0.1f, foodNormalServiceTime);

        serveTogetherTime = Mathf.Max(0.1f, serveTogetherTime);

        goodServiceBonusPercent = Mathf.Max(0f, goodServiceBonusPercent);
    }

    private void Log(string message)
    {
        if (!debugLogs)
            return;

        Debug.Log("[CustomerSpawner] " + message, this);
    }
}
