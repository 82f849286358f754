/// <summary>
/// Movement state of a single customer.
/// </summary>
public enum CustomerState
{
    Idle,
    Walking,
    ArrivedAtDestination
}
