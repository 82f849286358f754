/*
 * Runs one group of customers through a restaurant visit as a small state machine: an optional
 * queue wait with its own patience bar, walking to a table, thinking, waiting for the order to be
 * taken, waiting for the first dish, waiting for the rest, eating, paying and walking out. The
 * main phase coroutines go through StartNewRoutine, which stops the previous one, so starting a
 * phase cancels whatever phase was running. The queue arrival and queue patience coroutines run
 * beside it and are stopped only by StopQueueWaiting. Callers set values with Initialize and
 * optionally ConfigureQueueWaiting, move the group with GoToQueueSlots or GoToTable, then drive it
 * with TakeOrder and TryServeDish. Leaving ends once every live customer has reported through
 * NotifyCustomerReachedExit, or the leave coroutine sees the count complete; the table is then
 * released and the group object destroyed.
 */
using UnityEngine;
using System.Collections;

public class CustomerGroup : MonoBehaviour
{
    [Header("Customers")]
    [SerializeField] private CustomerController[] customers;

    [Header("Order")]
    [SerializeField] private MenuDatabase menuDatabase;

    [Header("Exit")]
    [SerializeField] private Transform leavePoint;

    /// <summary>
    /// Set only by GoToTable, so it stays null while the group is in the queue; every table call
    /// checks for null first.
    /// </summary>
    private TableStation assignedTable;

    /// <summary>
    /// Stays null until TakeOrder builds it, and GetServedOrderCount treats null as zero served.
    /// </summary>
    private CustomerOrder[] orders;

    /// <summary>
    /// Handle of the single phase coroutine that StartNewRoutine replaces.
    /// </summary>
    private Coroutine currentRoutine;
    private Coroutine queueArrivalRoutine;
    private Coroutine queueWaitingRoutine;
    private CustomerQueue ownerQueue;
    /// <summary>
    /// Exit used when leaving from the queue; LeaveQueueRoutine falls back to leavePoint when it is
    /// null.
    /// </summary>
    private Transform queueLeavePoint;

    [Header("Queue")]
    [SerializeField] private float queueSpacing = 0.6f;

    [Header("Queue Patience Visual")]
    [SerializeField] private float queuePatienceShowDelay = 1.5f;
    [SerializeField] private CustomerQueuePatienceUI queuePatienceUI;
    /// <summary>
    /// These queue values keep their defaults unless ConfigureQueueWaiting overwrites them.
    /// </summary>
    private CustomerQueuePatienceUI queuePatiencePrefab;
    private float queuePatienceHeight = 2.2f;
    private Vector3 queuePatienceOffset = Vector3.zero;
    private float queuePatienceTime = 35f;
    private float queueWarningThreshold = 0.3f;
    [SerializeField] private float secondsBeforeReadyToOrder = 3f;

    [Header("Order Attention Patience")]
    [SerializeField] private float orderAttentionTime = 15f;

    [SerializeField] private float orderWarningThreshold = 0.3f;

    [Header("Food Wait Patience")]
    [SerializeField] private float foodGoodServiceTime = 20f;
    [SerializeField] private float foodNormalServiceTime = 20f;

    [Header("Serve Together")]
    [SerializeField] private float serveTogetherTime = 8f;

    [Header("Eating")]
    [SerializeField] private float eatTime = 5f;
    [SerializeField] private float sitIdleBeforeLeavingTime = 0.75f;

    [Header("Payment")]
    [SerializeField] private bool payWhenAllOrdersServed = true;
    /// <summary>
    /// Added on top of the base price only when foodServiceQuality is still Good at payment.
    /// </summary>
    [SerializeField] private float goodServiceBonusPercent = 20f;

    [SerializeField] private float exitSpacing = 0.5f;
    [SerializeField] private bool destroyCustomersWhenTheyReachExit = true;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = true;

    /// <summary>
    /// Counts array slots, null ones included, so orders and lost-customer reports use the same
    /// size.
    /// </summary>
    public int GroupSize
    {
        get
        {
            if (customers == null)
                return 0;

            return customers.Length;
        }
    }

    public bool IsSeated { get { return isSeated; } }
    public bool IsReadyToOrder { get { return isReadyToOrder; } }
    public bool HasTakenOrder { get { return hasTakenOrder; } }
    public bool HasLostPatience { get { return hasLostPatience; } }
    public bool IsWaitingInQueue { get { return isWaitingInQueue; } }
    public CustomerOrder[] Orders { get { return orders; } }

    public CustomerGroupState State { get { return state; } }

    public CustomerServiceQuality OrderAttentionQuality { get { return orderAttentionQuality; } }
    public CustomerServiceQuality FoodServiceQuality { get { return foodServiceQuality; } }

    /// <summary>
    /// Runs after the Update calls that move customers, so the queue bar follows where the group is
    /// this frame.
    /// </summary>
    private void LateUpdate()
    {
        UpdateQueuePatiencePosition();
    }
    
    private CustomerGroupState state;
    private CustomerServiceQuality orderAttentionQuality = CustomerServiceQuality.None;
    private CustomerServiceQuality foodServiceQuality = CustomerServiceQuality.None;

    private bool isSeated;
    private bool isReadyToOrder;
    private bool hasTakenOrder;
    private bool hasLostPatience;
    /// <summary>
    /// Cleared each time the group becomes ready, so the orange switch happens at most once per
    /// order wait.
    /// </summary>
    private bool warningColorApplied;
    /// <summary>
    /// One-time guards, so payment and lost-customer reports are not counted twice when several
    /// paths reach them.
    /// </summary>
    private bool hasPaidOrderRewards;
    private bool hasRegisteredLostCustomers;
    private bool isWaitingInQueue;
    private bool hasStartedQueuePatience;

    /// <summary>
    /// Exit bookkeeping: one flag per customer slot and a count of arrivals against the number of
    /// live customers, filled by PrepareExitTracking.
    /// </summary>
    private bool[] customersReachedExit;
    private int exitReachedCount;
    private int exitTargetCount;
    private bool isLeavingThroughExit;
    private bool isFinalizingExit;
    /// <summary>
    /// Kept so that a finish driven by the exit trigger still passes the right dirty flag to
    /// ReleaseTable.
    /// </summary>
    private bool pendingMarkTableDirty;

    
    /// <summary>
    /// Negative bonus percentages are clamped to 0.
    /// </summary>
    public void SetPaymentSettings(bool payRewards, float goodBonusPercent)
    {
        payWhenAllOrdersServed = payRewards;
        goodServiceBonusPercent = Mathf.Max(0f, goodBonusPercent);
    }

    /// <summary>
    /// Clamps every timer to at least 0.1 seconds because the progress bars divide by these values;
    /// only the thinking delay may be zero. This overload leaves eatTime and all visit state
    /// unchanged.
    /// </summary>
    public void Initialize(
        CustomerController[] groupCustomers,
        MenuDatabase database,
        float readyToOrderTime,
        float attentionTime,
        float warningThreshold,
        float goodFoodTime,
        float normalFoodTime,
        float togetherTime,
        Transform exitPoint)
    {
        customers = groupCustomers;
        menuDatabase = database;
        secondsBeforeReadyToOrder = Mathf.Max(0f, readyToOrderTime);
        orderAttentionTime = Mathf.Max(0.1f, attentionTime);
        orderWarningThreshold = Mathf.Clamp01(warningThreshold);
        foodGoodServiceTime = Mathf.Max(0.1f, goodFoodTime);
        foodNormalServiceTime = Mathf.Max(0.1f, normalFoodTime);
        serveTogetherTime = Mathf.Max(0.1f, togetherTime);
        leavePoint = exitPoint;
    }

    /// <summary>
    /// Same as the shorter overload, and also clamps and stores the eating time.
    /// </summary>
    public void Initialize(
        CustomerController[] groupCustomers,
        MenuDatabase database,
        float readyToOrderTime,
        float attentionTime,
        float warningThreshold,
        float goodFoodTime,
        float normalFoodTime,
        float togetherTime,
        float eatingTime,
        Transform exitPoint)
    {
        Initialize(
            groupCustomers,
            database,
            readyToOrderTime,
            attentionTime,
            warningThreshold,
            goodFoodTime,
            normalFoodTime,
            togetherTime,
            exitPoint);

        eatTime = Mathf.Max(0.1f, eatingTime);
    }

    /// <summary>
    /// Marks the group as waiting but does not start the patience timer; that starts only after the
    /// group reaches its slots in GoToQueueSlots. The exit fallback is read from leavePoint as it
    /// is at the time of this call.
    /// </summary>
    public void ConfigureQueueWaiting(
        CustomerQueue queue,
        Transform exitPoint,
        float patienceTime,
        float warningThreshold,
        CustomerQueuePatienceUI patiencePrefab,
        float patienceHeight,
        Vector3 patienceOffset)
    {
        ownerQueue = queue;
        queueLeavePoint = exitPoint != null ? exitPoint : leavePoint;
        queuePatienceTime = Mathf.Max(0.1f, patienceTime);
        queueWarningThreshold = Mathf.Clamp01(warningThreshold);
        queuePatiencePrefab = patiencePrefab;
        queuePatienceHeight = patienceHeight;
        queuePatienceOffset = patienceOffset;
        isWaitingInQueue = true;
        hasStartedQueuePatience = false;

        SetCustomersSitting(false);
        SetCustomersEating(false);
        HideAllOrderBubbles();
        DestroyQueuePatienceUI();
    }

    /// <summary>
    /// Sends every customer to the same transform by filling a slot array with it.
    /// </summary>
    public void GoToQueuePoint(Transform queuePoint)
    {
        if (queuePoint == null || customers == null)
            return;

        Transform[] slots = new Transform[customers.Length];
        for (int i = 0; i < slots.Length; i++)
            slots[i] = queuePoint;

        GoToQueueSlots(slots);
    }

    /// <summary>
    /// Can be called again as the queue moves forward. Customers just walk to their new slots; the
    /// arrival coroutine restarts only until patience has begun, so moving up never resets a
    /// running timer.
    /// </summary>
    public void GoToQueueSlots(Transform[] assignedSlots)
    {
        if (assignedSlots == null || assignedSlots.Length == 0 || customers == null)
            return;

        SetCustomersSitting(false);
        SetCustomersEating(false);

        for (int i = 0; i < customers.Length; i++)
        {
            if (customers[i] == null)
                continue;

            Transform slot = GetAssignedQueueSlot(assignedSlots, i);

            if (slot == null)
                continue;

            customers[i].GoToPosition(slot.position, slot.rotation);
        }

        if (isWaitingInQueue && !hasStartedQueuePatience)
        {
            if (queueArrivalRoutine != null)
                StopCoroutine(queueArrivalRoutine);

            queueArrivalRoutine = StartCoroutine(WaitUntilQueuePointReachedThenStartPatience());
        }
    }
    /// <summary>
    /// When there are more customers than slots, the extra ones share the last slot. With 3 slots,
    /// index 3 gets slots[2], and a negative index also gets the last slot.
    /// </summary>
    private Transform GetAssignedQueueSlot(Transform[] assignedSlots, int customerIndex)
    {
        if (assignedSlots == null || assignedSlots.Length == 0)
            return null;

        if (customerIndex >= 0 && customerIndex < assignedSlots.Length)
            return assignedSlots[customerIndex];

        return assignedSlots[assignedSlots.Length - 1];
    }

    /// <summary>
    /// Leaves currentRoutine alone, so a table or leave phase already started keeps running.
    /// </summary>
    public void StopQueueWaiting()
    {
        isWaitingInQueue = false;
        hasStartedQueuePatience = false;

        if (queueArrivalRoutine != null)
        {
            StopCoroutine(queueArrivalRoutine);
            queueArrivalRoutine = null;
        }

        if (queueWaitingRoutine != null)
        {
            StopCoroutine(queueWaitingRoutine);
            queueWaitingRoutine = null;
        }

        DestroyQueuePatienceUI();
    }

    /// <summary>
    /// Does nothing unless the group is waiting. Unlike the timeout in QueueWaitingRoutine, it does
    /// not call ownerQueue or RegisterLostCustomers itself.
    /// </summary>
    public void ForceLeaveQueue()
    {
        if (!isWaitingInQueue)
            return;

        StopQueueWaiting();
        StartNewRoutine(LeaveQueueRoutine());
    }

    /// <summary>
    /// StopQueueWaiting runs first so a queue timer cannot expire after the group has been given a
    /// table. All visit flags and both quality values are reset so a group can be seated fresh.
    /// </summary>
    public void GoToTable(TableStation table)
    {
        if (table == null || customers == null)
            return;

        StopQueueWaiting();

        assignedTable = table;

        isSeated = false;
        isReadyToOrder = false;
        hasTakenOrder = false;
        hasLostPatience = false;
        warningColorApplied = false;
        hasPaidOrderRewards = false;
        hasRegisteredLostCustomers = false;

        orderAttentionQuality = CustomerServiceQuality.None;
        foodServiceQuality = CustomerServiceQuality.None;

        state = CustomerGroupState.GoingToTable;

        if (assignedTable != null)
            assignedTable.HideOrderReadyIndicator();

        SetCustomersSitting(false);
        SetCustomersEating(false);
        HideAllOrderBubbles();

        for (int i = 0; i < customers.Length; i++)
        {
            if (customers[i] == null)
                continue;

            Transform seat = table.GetSeatPoint(i);

            if (seat == null)
                continue;

            customers[i].GoToPosition(seat.position, seat.rotation);
        }

        // Replaces any running phase, such as a queue leave, with the seating sequence.
        StartNewRoutine(WaitUntilArrivedThenReadyToOrder());
    }

    /// <summary>
    /// True only in the WaitingToOrder window, after thinking and before the group has either given
    /// its order or lost patience.
    /// </summary>
    public bool CanTakeOrder()
    {
        return isSeated &&
               isReadyToOrder &&
               !hasTakenOrder &&
               !hasLostPatience &&
               state == CustomerGroupState.WaitingToOrder;
    }

    /// <summary>
    /// Returns false without side effects when the group cannot order or no menu is assigned.
    /// </summary>
    public bool TakeOrder()
    {
        if (!CanTakeOrder())
            return false;

        if (menuDatabase == null)
        {
            Log("No hay MenuDatabase asignado.");
            return false;
        }

        GenerateOrders();

        hasTakenOrder = true;
        isReadyToOrder = false;

        if (orderAttentionQuality == CustomerServiceQuality.None)
            orderAttentionQuality = CustomerServiceQuality.Normal;

        if (assignedTable != null)
            assignedTable.HideOrderReadyIndicator();

        Log("Comanda tomada. Calidad atención: " + orderAttentionQuality);

        // Replacing the seating coroutine here is safe because the nested attention timer it was
        // waiting on ends by itself next frame once hasTakenOrder is true.
        StartNewRoutine(WaitForFirstDishRoutine());

        return true;
    }

    /// <summary>
    /// Overload for callers that do not need the index of the matched order.
    /// </summary>
    public bool TryServeDish(KitchenItemData deliveredItem)
    {
        int ignoredServedOrderIndex;
        return TryServeDish(deliveredItem, out ignoredServedOrderIndex);
    }

    /// <summary>
    /// Matches the first unserved order whose required kitchen item is the same object as
    /// deliveredItem, so two customers with the same dish are served in array order. Returns false
    /// and leaves servedOrderIndex at -1 on null input, outside the two food-waiting states, or
    /// when nothing matches.
    /// </summary>
    public bool TryServeDish(KitchenItemData deliveredItem, out int servedOrderIndex)
    {
        servedOrderIndex = -1;

        if (deliveredItem == null)
            return false;

        if (!hasTakenOrder || orders == null || hasLostPatience)
            return false;

        if (state != CustomerGroupState.WaitingForFirstDish && state != CustomerGroupState.WaitingForAllDishes)
            return false;

        for (int i = 0; i < orders.Length; i++)
        {
            CustomerOrder order = orders[i];

            if (order == null || order.isServed || order.menuItem == null)
                continue;

            if (order.menuItem.requiredKitchenItem == null)
                continue;

            if (order.menuItem.requiredKitchenItem != deliveredItem)
                continue;

            // Read before marking the order served, so it is true only for the first plate of the
            // group.
            bool firstDish = GetServedOrderCount() == 0;
            order.isServed = true;
            servedOrderIndex = i;

            if (order.customer != null)
                order.customer.HideOrderBubble();

            Log("Pedido servido: " + order.menuItem.itemName);

            // A one-customer group finishes on its first dish. A later last dish completes here,
            // and CompleteGroup's StartNewRoutine stops the serve-together countdown.
            if (AreAllOrdersServed())
            {
                CompleteGroup();
                return true;
            }

            // Starting the serve-together countdown replaces WaitForFirstDishRoutine.
            if (firstDish)
                StartNewRoutine(ServeTogetherRoutine());

            return true;
        }

        return false;
    }

    /// <summary>
    /// Ignored unless the group is leaving and not already finishing. Customers that are unknown or
    /// already counted are ignored as well, and tracking is prepared lazily if the trigger fires
    /// before a leave routine has set it up.
    /// </summary>
    public void NotifyCustomerReachedExit(CustomerController customer)
    {
        if (customer == null)
            return;

        if (!IsGroupLeaving())
            return;

        if (isFinalizingExit)
            return;

        if (customersReachedExit == null)
            PrepareExitTracking(pendingMarkTableDirty);

        int customerIndex = GetCustomerIndex(customer);

        if (customerIndex < 0)
            return;

        if (customersReachedExit[customerIndex])
            return;

        customersReachedExit[customerIndex] = true;
        exitReachedCount++;

        Log(string.Format("Cliente salió: {0} ({1}/{2})",
            customer.name,
            exitReachedCount,
            exitTargetCount));

        if (destroyCustomersWhenTheyReachExit)
        {
            // Destroy takes effect only at the end of the frame, so the customer is deactivated
            // first to hide it at once. Afterwards its array slot compares equal to null and is
            // skipped.
            customer.gameObject.SetActive(false);
            Destroy(customer.gameObject);
        }

        if (AllExitCustomersRegistered())
            FinalizeExitFromTrigger();
    }

    /// <summary>
    /// Waits until every customer stands at its slot, then waits the show delay before the bar
    /// appears. The flags are checked again after the delay because the group may have been seated
    /// or sent away during it.
    /// </summary>
    private IEnumerator WaitUntilQueuePointReachedThenStartPatience()
    {
        while (isWaitingInQueue && !AllCustomersArrived())
            yield return null;

        if (!isWaitingInQueue || hasStartedQueuePatience)
        {
            queueArrivalRoutine = null;
            yield break;
        }

        if (queuePatienceShowDelay > 0f)
            yield return new WaitForSeconds(queuePatienceShowDelay);

        queueArrivalRoutine = null;

        if (!isWaitingInQueue || hasStartedQueuePatience)
            yield break;

        StartQueuePatienceTimer();
    }
    /// <summary>
    /// Shows a full green bar before the countdown starts, so the first frame already shows the
    /// right state.
    /// </summary>
    private void StartQueuePatienceTimer()
    {
        hasStartedQueuePatience = true;

        CreateQueuePatienceUI();

        SetQueuePatienceGreen();
        SetQueuePatienceProgress(1f);

        if (queueWaitingRoutine != null)
            StopCoroutine(queueWaitingRoutine);

        queueWaitingRoutine = StartCoroutine(QueueWaitingRoutine());
    }
    /// <summary>
    /// Counts down queuePatienceTime. With 35 seconds and a threshold of 0.3, the bar turns orange
    /// once 10.5 seconds remain. On timeout it leaves the queue, reports the whole group as lost
    /// and walks out. If waiting was stopped in the meantime, it ends without side effects.
    /// </summary>
    private IEnumerator QueueWaitingRoutine()
    {
        float timer = queuePatienceTime;
        bool warningApplied = false;

        SetQueuePatienceGreen();
        SetQueuePatienceProgress(1f);

        while (timer > 0f && isWaitingInQueue)
        {
            timer -= Time.deltaTime;

            float value = Mathf.Clamp01(timer / queuePatienceTime);

            if (!warningApplied && value <= queueWarningThreshold)
            {
                warningApplied = true;
                SetQueuePatienceOrange();
            }

            SetQueuePatienceProgress(value);

            yield return null;
        }

        if (!isWaitingInQueue)
            yield break;

        if (ownerQueue != null)
            ownerQueue.RemoveWaitingGroup(this);

        RegisterLostCustomers();

        isWaitingInQueue = false;
        queueWaitingRoutine = null;

        DestroyQueuePatienceUI();

        StartNewRoutine(LeaveQueueRoutine());
    }
    
    /// <summary>
    /// Lines customers up to the left of the exit, along its negative right axis, each exitSpacing
    /// further out, so with 0.5 the third customer stands 1.0 unit away. With no exit at all, the
    /// group object is destroyed at once and no exit tracking is set up.
    /// </summary>
    private IEnumerator LeaveQueueRoutine()
    {
        HideAllOrderBubbles();
        DestroyQueuePatienceUI();

        SetCustomersSitting(false);
        SetCustomersEating(false);

        Transform currentLeavePoint = queueLeavePoint != null ? queueLeavePoint : leavePoint;

        if (currentLeavePoint == null)
        {
            Log("LeavePoint de cola no asignado. Destruyendo grupo.");
            Destroy(gameObject);
            yield break;
        }

        state = CustomerGroupState.LeavingAngry;

        PrepareExitTracking(false);

        if (customers != null)
        {
            for (int i = 0; i < customers.Length; i++)
            {
                if (customers[i] == null)
                    continue;

                Vector3 offset = -currentLeavePoint.right * exitSpacing * i;
                Vector3 targetPosition = currentLeavePoint.position + offset;

                customers[i].GoToPosition(
                    targetPosition,
                    currentLeavePoint.rotation
                );
            }
        }

        // Waits until the exit trigger finishes the group or every live customer has been counted.
        while (!isFinalizingExit && !AllExitCustomersRegistered())
            yield return null;

        if (!isFinalizingExit)
            FinalizeExitFromTrigger();
    }
    
    /// <summary>
    /// Reuses an instance already assigned in the Inspector; otherwise it creates one from the
    /// prefab and parents it to the group, keeping its world position. Without a prefab it only
    /// warns, and the bar setters then do nothing because of their null checks.
    /// </summary>
    private void CreateQueuePatienceUI()
    {
        if (queuePatienceUI != null)
        {
            queuePatienceUI.Show();
            UpdateQueuePatiencePosition();
            return;
        }

        if (queuePatiencePrefab == null)
        {
            Debug.LogWarning("[CustomerGroup] QueuePatiencePrefab no asignado.", this);
            return;
        }

        Vector3 spawnPosition = GetQueuePatienceWorldPosition();

        queuePatienceUI = Instantiate(
            queuePatiencePrefab,
            spawnPosition,
            Quaternion.identity);

        queuePatienceUI.name = "QueuePatienceUI";
        queuePatienceUI.transform.SetParent(transform, true);

        queuePatienceUI.Show();

        UpdateQueuePatiencePosition();
    }
    /// <summary>
    /// Also destroys an instance that was assigned in the Inspector, so showing the bar again
    /// afterwards needs the prefab.
    /// </summary>
    private void DestroyQueuePatienceUI()
    {
        if (queuePatienceUI == null)
            return;

        Destroy(queuePatienceUI.gameObject);
        queuePatienceUI = null;
    }

    private void UpdateQueuePatiencePosition()
    {
        if (queuePatienceUI == null)
            return;

        queuePatienceUI.transform.position = GetQueuePatienceWorldPosition();
    }

    /// <summary>
    /// Averages the positions of the live customers, raises the result by the height and adds the
    /// offset. Customers at x 0 and x 2 on the ground with height 2.2 give (1, 2.2, 0) plus the
    /// offset. With no live customers, it falls back to the group's own position.
    /// </summary>
    private Vector3 GetQueuePatienceWorldPosition()
    {
        if (customers == null || customers.Length == 0)
        {
            return transform.position
                + Vector3.up * queuePatienceHeight
                + queuePatienceOffset;
        }

        Vector3 center = Vector3.zero;
        int validCustomers = 0;

        for (int i = 0; i < customers.Length; i++)
        {
            if (customers[i] == null)
                continue;

            center += customers[i].transform.position;
            validCustomers++;
        }

        if (validCustomers <= 0)
        {
            return transform.position
                + Vector3.up * queuePatienceHeight
                + queuePatienceOffset;
        }

        center /= validCustomers;
        center.y += queuePatienceHeight;

        return center + queuePatienceOffset;
    }

    /// <summary>
    /// These wrappers let the timer code run whether or not a bar exists.
    /// </summary>
    private void SetQueuePatienceProgress(float value01)
    {
        if (queuePatienceUI != null)
            queuePatienceUI.SetProgress(value01);
    }

    private void SetQueuePatienceGreen()
    {
        if (queuePatienceUI != null)
            queuePatienceUI.SetGreen();
    }

    private void SetQueuePatienceOrange()
    {
        if (queuePatienceUI != null)
            queuePatienceUI.SetOrange();
    }
    
    /// <summary>
    /// Seating sequence: once all have arrived they sit and think, then become ready with Good
    /// attention and a full green table bar. If the attention timer runs out before the order is
    /// taken, the group loses patience.
    /// </summary>
    private IEnumerator WaitUntilArrivedThenReadyToOrder()
    {
        while (!AllCustomersArrived())
            yield return null;

        isSeated = true;
        state = CustomerGroupState.ThinkingOrder;

        SetCustomersSitting(true);
        SetCustomersEating(false);

        Log(string.Format(
            "Grupo sentado. Pensando pedido durante {0:0.0}s...",
            secondsBeforeReadyToOrder));

        yield return new WaitForSeconds(secondsBeforeReadyToOrder);

        // The wait may have ended after the order was taken or patience was lost, and becoming
        // ready then would reopen a finished phase.
        if (hasTakenOrder || hasLostPatience)
            yield break;

        isReadyToOrder = true;
        warningColorApplied = false;
        orderAttentionQuality = CustomerServiceQuality.Good;
        state = CustomerGroupState.WaitingToOrder;

        if (assignedTable != null)
        {
            assignedTable.ShowOrderReadyIndicator();
            assignedTable.SetOrderPatienceGreen();
            assignedTable.SetOrderPatienceProgress(1f);
        }

        Log("Grupo listo para pedir.");

        yield return StartCoroutine(RunOrderAttentionTimer());

        if (!hasTakenOrder)
            LosePatience("El grupo perdió la paciencia esperando a que le tomasen nota.");
    }

    /// <summary>
    /// Started and awaited by the seating sequence. It ends early as soon as the order is taken,
    /// and only the first drop past the threshold lowers the attention quality.
    /// </summary>
    private IEnumerator RunOrderAttentionTimer()
    {
        float timer = orderAttentionTime;

        while (timer > 0f && !hasTakenOrder)
        {
            timer -= Time.deltaTime;

            float value = timer / orderAttentionTime;

            if (!warningColorApplied && value <= orderWarningThreshold)
            {
                warningColorApplied = true;
                orderAttentionQuality = CustomerServiceQuality.Normal;

                if (assignedTable != null)
                    assignedTable.SetOrderPatienceOrange();
            }

            if (assignedTable != null)
                assignedTable.SetOrderPatienceProgress(value);

            yield return null;
        }
    }

    /// <summary>
    /// Picks one random menu item per customer slot, null slots included, so orders[i] always
    /// belongs to customers[i]. An order with a null menu item is skipped by TryServeDish and
    /// PayOrderRewards.
    /// </summary>
    private void GenerateOrders()
    {
        orders = new CustomerOrder[GroupSize];

        for (int i = 0; i < orders.Length; i++)
        {
            MenuItemData selectedItem = menuDatabase.GetRandomMenuItem();

            orders[i] = new CustomerOrder
            {
                customer = customers[i],
                menuItem = selectedItem,
                isServed = false
            };

            if (customers[i] != null)
                customers[i].ShowOrderBubble(selectedItem);

            if (selectedItem != null)
                Log($"Cliente {i + 1} pide: {selectedItem.itemName}");
        }
    }

    /// <summary>
    /// Food quality starts Good and drops to Normal only if the green phase runs out with nothing
    /// served. With the defaults, a first dish at 15 seconds keeps Good, one at 30 seconds gives
    /// Normal, and none by 40 seconds makes the group leave.
    /// </summary>
    private IEnumerator WaitForFirstDishRoutine()
    {
        state = CustomerGroupState.WaitingForFirstDish;
        foodServiceQuality = CustomerServiceQuality.Good;

        SetCustomersSitting(true);
        SetCustomersEating(false);

        if (assignedTable != null)
        {
            assignedTable.ShowFoodWaitingIndicator();
            assignedTable.SetOrderPatienceGreen();
            assignedTable.SetOrderPatienceProgress(1f);
        }

        Log("Esperando primer plato. Fase verde.");

        float greenTimer = foodGoodServiceTime;

        while (greenTimer > 0f && GetServedOrderCount() == 0)
        {
            greenTimer -= Time.deltaTime;

            if (assignedTable != null)
                assignedTable.SetOrderPatienceProgress(greenTimer / foodGoodServiceTime);

            yield return null;
        }

        // A served dish has already replaced this routine through TryServeDish; the check also
        // covers a group that lost patience.
        if (GetServedOrderCount() > 0 || hasLostPatience)
            yield break;

        foodServiceQuality = CustomerServiceQuality.Normal;

        if (assignedTable != null)
        {
            assignedTable.ShowFoodWaitingIndicator();
            assignedTable.SetOrderPatienceOrange();
            assignedTable.SetOrderPatienceProgress(1f);
        }

        Log("Esperando primer plato. Fase naranja.");

        float orangeTimer = foodNormalServiceTime;

        while (orangeTimer > 0f && GetServedOrderCount() == 0)
        {
            orangeTimer -= Time.deltaTime;

            if (assignedTable != null)
                assignedTable.SetOrderPatienceProgress(orangeTimer / foodNormalServiceTime);

            yield return null;
        }

        if (GetServedOrderCount() == 0)
            LosePatience("El grupo se fue porque no recibió ningún plato.");
    }

    /// <summary>
    /// Runs after the first dish; if the rest are not all served in time the group leaves angry,
    /// and the served dishes are then turned dirty.
    /// </summary>
    private IEnumerator ServeTogetherRoutine()
    {
        state = CustomerGroupState.WaitingForAllDishes;

        SetCustomersSitting(true);
        SetCustomersEating(false);

        if (assignedTable != null)
        {
            assignedTable.ShowFoodWaitingIndicator();
            assignedTable.SetOrderPatienceOrange();
            assignedTable.SetOrderPatienceProgress(1f);
        }

        Log("Primer plato servido. Esperando que sirvas al resto para comer juntos.");

        float timer = serveTogetherTime;

        while (timer > 0f && !AreAllOrdersServed())
        {
            timer -= Time.deltaTime;

            if (assignedTable != null)
                assignedTable.SetOrderPatienceProgress(timer / serveTogetherTime);

            yield return null;
        }

        if (AreAllOrdersServed())
        {
            CompleteGroup();
            yield break;
        }

        LosePatience("El grupo se fue porque no serviste todos los platos a tiempo.");
    }

    /// <summary>
    /// Pays before eating starts, and the guard inside PayOrderRewards keeps it to one payment even
    /// when both TryServeDish and this countdown reach completion.
    /// </summary>
    private void CompleteGroup()
    {
        state = CustomerGroupState.Completed;
        PayOrderRewards();
        HideAllOrderBubbles();

        if (assignedTable != null)
        {
            assignedTable.HideOrderReadyIndicator();
        }

        Log("Todos los pedidos servidos. Grupo comiendo.");

        StartNewRoutine(EatAndLeaveHappyRoutine());
    }

    /// <summary>
    /// After eating, the served dishes become dirty dishes on the table. The happy exit then passes
    /// false, so the group itself never marks the table dirty.
    /// </summary>
    private IEnumerator EatAndLeaveHappyRoutine()
    {
        state = CustomerGroupState.Eating;

        SetCustomersSitting(true);
        SetCustomersEating(true);

        yield return new WaitForSeconds(eatTime);

        SetCustomersEating(false);
        SetCustomersSitting(true);

        if (assignedTable != null)
            assignedTable.ConvertServedDishesToDirtyDishes();

        state = CustomerGroupState.Completed;

        Log("Grupo terminó de comer. Esperando sentado antes de marcharse.");

        if (sitIdleBeforeLeavingTime > 0f)
            yield return new WaitForSeconds(sitIdleBeforeLeavingTime);

        // Yielding the enumerator runs the leave steps inside this same coroutine, so
        // currentRoutine still controls it.
        yield return LeaveHappyRoutine();
    }

    /// <summary>
    /// Reports the whole group as lost once and turns any quality that was never rated into Failed;
    /// for example, leaving before ordering fails both attention and food. The leave runs as a new
    /// phase that replaces the caller's routine.
    /// </summary>
    private void LosePatience(string reason)
    {
        RegisterLostCustomers();

        hasLostPatience = true;
        isReadyToOrder = false;
        state = CustomerGroupState.LeavingAngry;

        orderAttentionQuality = orderAttentionQuality == CustomerServiceQuality.None
            ? CustomerServiceQuality.Failed
            : orderAttentionQuality;

        foodServiceQuality = foodServiceQuality == CustomerServiceQuality.None
            ? CustomerServiceQuality.Failed
            : foodServiceQuality;

        SetCustomersEating(false);
        SetCustomersSitting(false);
        HideAllOrderBubbles();
        DestroyQueuePatienceUI();

        if (assignedTable != null)
        {
            assignedTable.HideOrderReadyIndicator();
        }

        Log(reason);

        StartNewRoutine(LeaveAngryRoutine());
    }
    
    /// <summary>
    /// Adds the rewards of all orders, with negatives counted as 0. Base 30 with 20 percent gives
    /// bonus 6 and pays 36; base 12 gives 2.4, which rounds to 2. The day summary gets base and
    /// bonus separately, while the wallet gets their sum.
    /// </summary>
    private void PayOrderRewards()
    {
        if (!payWhenAllOrdersServed)
            return;

        if (hasPaidOrderRewards)
            return;

        if (orders == null || orders.Length == 0)
            return;

        int baseAmount = 0;

        for (int i = 0; i < orders.Length; i++)
        {
            if (orders[i] == null || orders[i].menuItem == null)
                continue;

            baseAmount += Mathf.Max(0, orders[i].menuItem.rewardMoney);
        }

        // A zero total returns before the paid flag is set, so nothing is paid or registered.
        if (baseAmount <= 0)
            return;

        int bonusAmount = 0;

        if (foodServiceQuality == CustomerServiceQuality.Good && goodServiceBonusPercent > 0f)
        {
            bonusAmount = Mathf.RoundToInt(
                baseAmount * (goodServiceBonusPercent / 100f));
        }

        int finalAmount = baseAmount + bonusAmount;

        if (DaySummaryManager.Instance != null)
            DaySummaryManager.Instance.RegisterSale(baseAmount, bonusAmount, GroupSize);

        if (CurrencyManager.Instance != null)
            CurrencyManager.Instance.AddMoney(finalAmount);

        if (bonusAmount > 0)
        {
            Log(string.Format(
                "Pago Good Service: base {0} + bonus {1} = {2}",
                baseAmount,
                bonusAmount,
                finalAmount));
        }
        else
        {
            Log(string.Format(
                "Pago Normal Service: {0}",
                finalAmount));
        }

        hasPaidOrderRewards = true;
    }

    /// <summary>
    /// The table is only marked dirty when at least one dish was served, and those dishes are
    /// turned dirty at once, before walking out.
    /// </summary>
    private IEnumerator LeaveAngryRoutine()
    {
        bool markTableDirty = GetServedOrderCount() > 0;

        if (markTableDirty && assignedTable != null)
            assignedTable.ConvertServedDishesToDirtyDishes();

        yield return LeaveRoutine(markTableDirty);
    }

    private IEnumerator LeaveHappyRoutine()
    {
        yield return LeaveRoutine(false);
    }

    /// <summary>
    /// Keeps LeavingAngry if it is already set, otherwise switches to Leaving. The dirty flag is
    /// stored before anything else so the trigger path uses the same value.
    /// </summary>
    private IEnumerator LeaveRoutine(bool markTableDirty)
    {
        if (state != CustomerGroupState.LeavingAngry)
            state = CustomerGroupState.Leaving;

        pendingMarkTableDirty = markTableDirty;

        if (leavePoint == null)
        {
            Log("LeavePoint no asignado. Destruyendo grupo directamente.");
            ReleaseTable(markTableDirty);
            Destroy(gameObject);
            yield break;
        }

        PrepareExitTracking(markTableDirty);
        SendCustomersToLeavePoint();

        while (!isFinalizingExit && !AllExitCustomersRegistered())
            yield return null;

        if (!isFinalizingExit)
            FinalizeExitFromTrigger();
    }

    private void SendCustomersToLeavePoint()
    {
        if (customers == null || leavePoint == null)
            return;

        SetCustomersEating(false);
        SetCustomersSitting(false);

        for (int i = 0; i < customers.Length; i++)
        {
            if (customers[i] == null)
                continue;

            customers[i].HideOrderBubble();

            // Same left-of-exit line-up as the queue exit, so customers do not all aim for one
            // point.
            Vector3 offset = -leavePoint.right * exitSpacing * i;
            Vector3 targetPosition = leavePoint.position + offset;

            customers[i].GoToPosition(targetPosition, leavePoint.rotation);
        }
    }

    /// <summary>
    /// Resets all exit counters and counts only live customers as targets, since customers already
    /// destroyed compare equal to null. With none left, the group is finished and destroyed
    /// immediately.
    /// </summary>
    private void PrepareExitTracking(bool markTableDirty)
    {
        pendingMarkTableDirty = markTableDirty;
        isLeavingThroughExit = true;
        isFinalizingExit = false;
        exitReachedCount = 0;
        exitTargetCount = 0;

        int count = customers != null ? customers.Length : 0;
        customersReachedExit = new bool[count];

        for (int i = 0; i < count; i++)
        {
            if (customers[i] != null)
                exitTargetCount++;
        }

        if (exitTargetCount <= 0)
            FinalizeExitFromTrigger();
    }

    /// <summary>
    /// isLeavingThroughExit also covers the queue exit, which sets tracking before customers report
    /// in.
    /// </summary>
    private bool IsGroupLeaving()
    {
        return isLeavingThroughExit ||
               state == CustomerGroupState.Leaving ||
               state == CustomerGroupState.LeavingAngry;
    }

    private int GetCustomerIndex(CustomerController customer)
    {
        if (customer == null || customers == null)
            return -1;

        for (int i = 0; i < customers.Length; i++)
        {
            if (customers[i] == customer)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// False when there are no targets, so an empty group finishes only through the call in
    /// PrepareExitTracking.
    /// </summary>
    private bool AllExitCustomersRegistered()
    {
        return exitTargetCount > 0 && exitReachedCount >= exitTargetCount;
    }

    /// <summary>
    /// Guarded so that the trigger path and the waiting leave coroutine cannot both release the
    /// table and destroy the group.
    /// </summary>
    private void FinalizeExitFromTrigger()
    {
        if (isFinalizingExit)
            return;

        isFinalizingExit = true;
        isLeavingThroughExit = false;

        ReleaseTable(pendingMarkTableDirty);
        Log("Grupo eliminado al completar salida.");
        Destroy(gameObject);
    }

    /// <summary>
    /// Always clears the group from the table when one is assigned, whether or not it is marked
    /// dirty.
    /// </summary>
    private void ReleaseTable(bool markTableDirty)
    {
        if (assignedTable == null)
            return;

        // Dirty dishes the player already took while the group walked out leave the table clean.
        if (markTableDirty && assignedTable.HasDirtyDishes)
            assignedTable.SetDirty();

        assignedTable.ClearGroup();
    }

    /// <summary>
    /// The one place the phase coroutine is swapped, so at most one phase started here runs at a
    /// time.
    /// </summary>
    private void StartNewRoutine(IEnumerator routine)
    {
        if (currentRoutine != null)
            StopCoroutine(currentRoutine);

        currentRoutine = StartCoroutine(routine);
    }

    /// <summary>
    /// False for an empty array or any null entry, so wait loops on it never end for such a group.
    /// </summary>
    private bool AllCustomersArrived()
    {
        if (customers == null || customers.Length == 0)
            return false;

        for (int i = 0; i < customers.Length; i++)
        {
            if (customers[i] == null)
                return false;

            if (!customers[i].HasArrived)
                return false;
        }

        return true;
    }

    private void SetCustomersSitting(bool value)
    {
        if (customers == null)
            return;

        for (int i = 0; i < customers.Length; i++)
        {
            if (customers[i] != null)
                customers[i].SetSitting(value);
        }
    }

    private void SetCustomersEating(bool value)
    {
        if (customers == null)
            return;

        for (int i = 0; i < customers.Length; i++)
        {
            if (customers[i] != null)
                customers[i].SetEating(value);
        }
    }

    private int GetServedOrderCount()
    {
        if (orders == null)
            return 0;

        int servedCount = 0;

        for (int i = 0; i < orders.Length; i++)
        {
            if (orders[i] != null && orders[i].isServed)
                servedCount++;
        }

        return servedCount;
    }

    /// <summary>
    /// False when there are no orders, so a group that never ordered is never treated as complete.
    /// </summary>
    private bool AreAllOrdersServed()
    {
        if (orders == null || orders.Length == 0)
            return false;

        for (int i = 0; i < orders.Length; i++)
        {
            if (orders[i] == null || !orders[i].isServed)
                return false;
        }

        return true;
    }

    private void HideAllOrderBubbles()
    {
        if (customers == null)
            return;

        for (int i = 0; i < customers.Length; i++)
        {
            if (customers[i] != null)
                customers[i].HideOrderBubble();
        }
    }

    /// <summary>
    /// Counts GroupSize, null slots included, and only on the first call per visit.
    /// </summary>
    private void RegisterLostCustomers()
    {
        if (hasRegisteredLostCustomers)
            return;

        hasRegisteredLostCustomers = true;

        if (DaySummaryManager.Instance != null)
            DaySummaryManager.Instance.RegisterLostCustomers(GroupSize);
    }

    /// <summary>
    /// Writes nothing when debugLogs is off; otherwise each message is prefixed with the object
    /// name and linked to this component.
    /// </summary>
    private void Log(string message)
    {
        if (!debugLogs)
            return;

        Debug.Log("[CustomerGroup:" + name + "] " + message, this);
    }
}
