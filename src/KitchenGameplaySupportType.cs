/// <summary>
/// Kind of holder a kitchen item can rest on during service: counter, stove, fridge, fresh box or
/// the floor.
/// </summary>
public enum KitchenGameplaySupportType
{
    Counter,
    Stove,
    Fridge,
    FreshBox,
    Floor
}
