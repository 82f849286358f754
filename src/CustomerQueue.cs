/*
 * Holds customer groups waiting for a table and lays them out over an ordered array of queue slot
 * transforms, where each group reserves whole rows of slotsPerRow slots. TryAddGroup checks
 * capacity, configures the group's queue patience, places it, then immediately tries to seat
 * waiting groups through the table manager. NotifyTableAvailable schedules one delayed retry that
 * re-places and re-seats, and RemoveWaitingGroup re-packs the remaining groups. When the day timer
 * reports the day has ended, a pending retry is cancelled and the waiting groups are cleared and
 * told to leave; capacity checks also refuse new groups from then on.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomerQueue : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private TableManager tableManager;
    [SerializeField] private Transform leavePoint;

    [Header("Queue Slots")]
    [SerializeField] private Transform[] queueSlots;

    /// <summary>
    /// Row width used to round each group's slot reservation up; values below 1 are treated as 1.
    /// </summary>
    [SerializeField] private int slotsPerRow = 2;

    [Header("Queue Patience")]
    [SerializeField] private float queuePatienceTime = 35f;

    [Range(0f, 1f)]
    [SerializeField] private float queueWarningThreshold = 0.3f;

    [SerializeField] private float queuePatienceHeight = 2.2f;
    [SerializeField] private Vector3 queuePatienceOffset = Vector3.zero;

    [Header("Queue Patience UI")]
    [SerializeField] private CustomerQueuePatienceUI queuePatiencePrefab;

    [Header("Retry")]
    [SerializeField] private float retrySeatDelay = 0.2f;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = false;

    /// <summary>
    /// Arrival order here decides which group is packed into the earliest slots and which is
    /// offered a table first; destroyed groups can linger as null entries and are dropped lazily.
    /// </summary>
    private readonly List<CustomerGroup> waitingGroups = new List<CustomerGroup>();
    /// <summary>
    /// True while a delayed RetrySeatAfterDelay is pending, so repeated table notifications
    /// collapse into a single retry.
    /// </summary>
    private bool retryScheduled = false;

    private bool subscribedToDayTimer = false;

    private void OnEnable()
    {
        TrySubscribeDayTimer();
    }

    private void Start()
    {
        // Repeated here in case the day timer instance was still null during OnEnable; the
        // subscribedToDayTimer flag makes this a no-op when the first attempt succeeded.
        TrySubscribeDayTimer();
    }

    private void OnDisable()
    {
        UnsubscribeDayTimer();
    }

    public bool CanAcceptGroup()
    {
        if (DayTimerManager.Instance != null && DayTimerManager.Instance.IsDayEnded)
            return false;

        int neededSlots = GetReservedSlotCountForGroupSize(1);

        return GetAvailableSlotCount() >= neededSlots;
    }

    public bool CanAcceptGroup(CustomerGroup group)
    {
        if (group == null)
            return false;

        return CanAcceptGroup(group.GroupSize);
    }

    /// <summary>
    /// Capacity is counted in reserved slots, not customers. Example: 6 slots, slotsPerRow 2, a
    /// waiting group of 3 reserves 4 and leaves 2, so another group of 3 (needs 4) is refused while
    /// a group of 2 is accepted.
    /// </summary>
    public bool CanAcceptGroup(int groupSize)
    {
        if (DayTimerManager.Instance != null && DayTimerManager.Instance.IsDayEnded)
            return false;

        int neededSlots = GetReservedSlotCountForGroupSize(groupSize);

        return GetAvailableSlotCount() >= neededSlots;
    }

    public bool TryAddGroup(CustomerGroup group)
    {
        if (group == null)
            return false;

        if (!CanAcceptGroup(group))
        {
            Log($"No hay slots suficientes para grupo de {group.GroupSize}. Slots libres: {GetAvailableSlotCount()}");
            return false;
        }

        waitingGroups.Add(group);

        group.ConfigureQueueWaiting(
            this,
            leavePoint,
            queuePatienceTime,
            queueWarningThreshold,
            queuePatiencePrefab,
            queuePatienceHeight,
            queuePatienceOffset
        );

        // Placement runs before the seating attempt, so a group seated at once is first sent to
        // queue slots and then to its table.
        RefreshQueuePositions();
        TrySendWaitingGroupsToTables();

        return true;
    }

    public void RemoveWaitingGroup(CustomerGroup group)
    {
        if (group == null)
            return;

        bool removed = waitingGroups.Remove(group);

        if (removed)
        {
            RefreshQueuePositions();
        }
    }

    public void NotifyTableAvailable()
    {
        ScheduleRetrySeat();
    }

    /// <summary>
    /// Walks the queue in order and seats each group that the table manager finds a table for and
    /// that the table accepts; a front group that fits nowhere does not block smaller groups behind
    /// it. Each removal steps the index back so the next group is not skipped.
    /// </summary>
    public void TrySendWaitingGroupsToTables()
    {
        if (tableManager == null)
            return;

        bool changed = false;

        for (int i = 0; i < waitingGroups.Count; i++)
        {
            CustomerGroup group = waitingGroups[i];

            if (group == null)
            {
                waitingGroups.RemoveAt(i);
                i--;
                continue;
            }

            if (tableManager.TryGetAvailableTableForGroup(group, out TableStation table))
            {
                if (table.TryAssignGroup(group))
                {
                    waitingGroups.RemoveAt(i);
                    i--;
                    changed = true;
                    group.GoToTable(table);
                    Log("Grupo enviado a mesa: " + table.name);
                }
            }
        }

        // Re-packs only when at least one group left, closing the gaps it left behind.
        if (changed)
        {
            RefreshQueuePositions();
        }
    }

    public void TrySendFirstGroupToTable()
    {
        TrySendWaitingGroupsToTables();
    }

    /// <summary>
    /// Packs groups front to back: each takes as many consecutive slots as it has customers, then
    /// the index skips its whole reservation. Example: slotsPerRow 2, groups of 3 and 1 get slots
    /// 0-2 and slot 4, leaving slots 3 and 5 empty.
    /// </summary>
    public void RefreshQueuePositions()
    {
        CleanNullWaitingGroups();

        if (queueSlots == null || queueSlots.Length == 0)
            return;

        int currentSlotIndex = 0;

        for (int i = 0; i < waitingGroups.Count; i++)
        {
            CustomerGroup group = waitingGroups[i];

            if (group == null)
                continue;

            int requestedGroupSize = Mathf.Max(1, group.GroupSize);
            int reservedSlots = GetReservedSlotCountForGroupSize(requestedGroupSize);

            if (currentSlotIndex >= queueSlots.Length)
                break;

            // No hay bloque completo suficiente para este grupo.
            // Para evitar colocar mal personajes, dejamos de colocar grupos grandes.
            if (currentSlotIndex + reservedSlots > queueSlots.Length)
            {
                Log($"No hay bloque completo para grupo de {requestedGroupSize}. Necesita {reservedSlots} slots.");
                break;
            }

            Transform[] slotsForGroup = new Transform[requestedGroupSize];

            for (int j = 0; j < requestedGroupSize; j++)
            {
                slotsForGroup[j] = queueSlots[currentSlotIndex + j];
            }

            group.GoToQueueSlots(slotsForGroup);

            currentSlotIndex += reservedSlots;
        }
    }

    public int GetAvailableSlotCount()
    {
        if (queueSlots == null)
            return 0;

        int usedSlots = GetUsedSlotCount();

        return Mathf.Max(0, queueSlots.Length - usedSlots);
    }

    public int GetUsedSlotCount()
    {
        int usedSlots = 0;

        for (int i = 0; i < waitingGroups.Count; i++)
        {
            CustomerGroup group = waitingGroups[i];

            if (group == null)
                continue;

            usedSlots += GetReservedSlotCountForGroupSize(group.GroupSize);
        }

        return usedSlots;
    }

    /// <summary>
    /// Rounds the group size up to whole rows: size 3 with 2 per row gives ceil(1.5) = 2 rows, so 4
    /// slots; a size of 0 or less counts as 1.
    /// </summary>
    private int GetReservedSlotCountForGroupSize(int groupSize)
    {
        groupSize = Mathf.Max(1, groupSize);

        int clampedSlotsPerRow = Mathf.Max(1, slotsPerRow);

        int rows = Mathf.CeilToInt((float)groupSize / clampedSlotsPerRow);

        return rows * clampedSlotsPerRow;
    }

    private void TrySubscribeDayTimer()
    {
        if (subscribedToDayTimer)
            return;

        if (DayTimerManager.Instance == null)
            return;

        DayTimerManager.Instance.OnDayEnded += HandleDayEnded;
        subscribedToDayTimer = true;
    }

    /// <summary>
    /// If the instance is already gone the handler cannot be removed, but the flag is still cleared
    /// so a later enable can subscribe again.
    /// </summary>
    private void UnsubscribeDayTimer()
    {
        if (!subscribedToDayTimer)
            return;

        if (DayTimerManager.Instance != null)
        {
            DayTimerManager.Instance.OnDayEnded -= HandleDayEnded;
        }

        subscribedToDayTimer = false;
    }

    /// <summary>
    /// Cancelling first keeps a pending retry from seating anyone after the day has ended.
    /// </summary>
    private void HandleDayEnded()
    {
        if (retryScheduled)
        {
            CancelInvoke(nameof(RetrySeatAfterDelay));
            retryScheduled = false;
        }

        if (waitingGroups.Count == 0)
            return;

        // Copies and clears before notifying, so the loop runs over a fixed array even if
        // ForceLeaveQueue calls back into this queue.
        CustomerGroup[] groupsToLeave = waitingGroups.ToArray();
        waitingGroups.Clear();

        for (int i = 0; i < groupsToLeave.Length; i++)
        {
            if (groupsToLeave[i] == null)
                continue;

            groupsToLeave[i].ForceLeaveQueue();
        }

        Log("Fin de día: grupos en cola enviados fuera.");
    }

    private void ScheduleRetrySeat()
    {
        if (retryScheduled)
            return;

        retryScheduled = true;
        Invoke(nameof(RetrySeatAfterDelay), retrySeatDelay);
    }

    private void RetrySeatAfterDelay()
    {
        retryScheduled = false;

        RefreshQueuePositions();
        TrySendWaitingGroupsToTables();
    }

    /// <summary>
    /// Iterates backwards so each removal does not shift entries still to be visited.
    /// </summary>
    private void CleanNullWaitingGroups()
    {
        for (int i = waitingGroups.Count - 1; i >= 0; i--)
        {
            if (waitingGroups[i] == null)
            {
                waitingGroups.RemoveAt(i);
            }
        }
    }

    private void Log(string message)
    {
        if (!debugLogs)
            return;

        Debug.Log("[CustomerQueue] " + message, this);
    }
}
