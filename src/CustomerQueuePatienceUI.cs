/*
 * Wraps a PatienceBar under a root object that starts hidden, and forwards progress and colour
 * calls to the bar. Show resets the bar to green at full progress, and every call does nothing
 * when no bar was found.
 */
using UnityEngine;

public class CustomerQueuePatienceUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject root;
    [SerializeField] private PatienceBar patienceBar;

    private void Awake()
    {
        if (root == null)
        {
            // With no root assigned, showing and hiding act on this GameObject itself.
            root = gameObject;
        }

        if (patienceBar == null)
        {
            // The true argument also finds a bar on inactive children.
            patienceBar = GetComponentInChildren<PatienceBar>(true);
        }

        // Starts hidden, so the UI appears only after Show is called.
        Hide();
    }

    public void Show()
    {
        if (root != null)
        {
            root.SetActive(true);
        }

        if (patienceBar != null)
        {
            patienceBar.SetVisible(true);
            patienceBar.SetGreen();
            patienceBar.SetProgress(1f);
        }
    }

    public void Hide()
    {
        if (patienceBar != null)
        {
            patienceBar.SetVisible(false);
        }

        if (root != null)
        {
            root.SetActive(false);
        }
    }

    public void SetProgress(float value01)
    {
        if (patienceBar != null)
        {
            // Input is clamped to 0–1 before it reaches the bar, e.g. 1.4 becomes 1 and -0.2
            // becomes 0.
            patienceBar.SetProgress(Mathf.Clamp01(value01));
        }
    }

    public void SetGreen()
    {
        if (patienceBar != null)
        {
            patienceBar.SetGreen();
        }
    }

    public void SetOrange()
    {
        if (patienceBar != null)
        {
            patienceBar.SetOrange();
        }
    }
}
