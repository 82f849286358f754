/// <summary>
/// What a stove shows while cooking a recipe: a progress bar, only a warning, or nothing.
/// </summary>
public enum StoveRecipeVisualMode
{
    ProgressBar,
    WarningOnly,
    None
}
