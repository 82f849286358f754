/*
 * Switches to service mode when pressed, unless no mode manager exists or service is already
 * active.
 */
using UnityEngine;

public class EntranceOpenButton : MonoBehaviour
{
    public void PressButton()
    {
        if (GameModeManager.Instance == null)
        {
            return;
        }

        if (GameModeManager.Instance.IsServiceMode)
        {
            return;
        }

        GameModeManager.Instance.SetServiceMode();
    }
}
