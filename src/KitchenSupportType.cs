/// <summary>
/// Kind of floor piece that countertop items may stand on.
/// </summary>
public enum KitchenSupportType
{
    Counter,
    Table
}
