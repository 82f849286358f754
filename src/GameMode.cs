/// <summary>
/// The two phases of a day: building the restaurant, then serving customers.
/// </summary>
public enum GameMode
{
    Preparation,
    Service
}
