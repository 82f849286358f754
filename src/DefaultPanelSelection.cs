/*
 * Each time the panel is enabled, selects a chosen Selectable one frame later through a coroutine.
 * Disabling the panel cancels a pending attempt. The selection is skipped when there is no current
 * EventSystem or when the target is missing, inactive in the hierarchy or not interactable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DefaultPanelSelection : MonoBehaviour
{
    [Header("Default Selection")]
    [SerializeField] private Selectable defaultSelectable;

    private Coroutine selectRoutine;

    private void OnEnable()
    {
        SelectDefaultNextFrame();
    }

    private void OnDisable()
    {
        if (selectRoutine != null)
        {
            StopCoroutine(selectRoutine);
            selectRoutine = null;
        }
    }

    private void SelectDefaultNextFrame()
    {
        if (defaultSelectable == null)
        {
            return;
        }

        if (selectRoutine != null)
        {
            // Only one pending selection exists at a time, and a restart cancels the previous one.
            StopCoroutine(selectRoutine);
        }

        selectRoutine = StartCoroutine(SelectRoutine());
    }

    private IEnumerator SelectRoutine()
    {
        // Every check below runs a frame after the panel was enabled.
        yield return null;

        if (EventSystem.current == null)
        {
            yield break;
        }

        if (defaultSelectable == null)
        {
            yield break;
        }

        if (!defaultSelectable.gameObject.activeInHierarchy)
        {
            yield break;
        }

        if (!defaultSelectable.interactable)
        {
            yield break;
        }

        // Clearing first matters because setting the object that is already selected does nothing,
        // so selection events fire again.
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(defaultSelectable.gameObject);

        defaultSelectable.Select();

        selectRoutine = null;
    }
}
