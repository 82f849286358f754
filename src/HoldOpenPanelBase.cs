/*
 * Abstract MonoBehaviour base that leaves every IHoldOpenPanel member for subclasses to implement.
 */
using UnityEngine;

public abstract class HoldOpenPanelBase : MonoBehaviour, IHoldOpenPanel
{
    public abstract bool IsOpen
    {
        get;
    }

    public abstract void OpenPanel();

    public abstract void ClosePanel();

    public abstract void OnPanelClosed();
}
