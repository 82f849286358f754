/// <summary>
/// A panel that stays open while its input is held.
/// </summary>
public interface IHoldOpenPanel
{
    bool IsOpen { get; }

    void OpenPanel();

    void ClosePanel();

    void OnPanelClosed();
}
