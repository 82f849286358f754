/// <summary>
/// How well one part of a group's visit was served; None until it is judged.
/// </summary>
public enum CustomerServiceQuality
{
    None,
    Good,
    Normal,
    Failed
}
