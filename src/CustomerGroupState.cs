/// <summary>
/// Stages a customer group goes through, from the entrance queue until it leaves.
/// </summary>
public enum CustomerGroupState
{
    WaitingInQueue,
    GoingToTable,
    ThinkingOrder,
    WaitingToOrder,
    WaitingForFirstDish,
    WaitingForAllDishes,
    Eating,
    Completed,
    Leaving,
    LeavingAngry
}
