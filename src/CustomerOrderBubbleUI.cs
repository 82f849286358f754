/*
 * Shows a speech bubble holding the ordered menu item's icon, and hides it for a null item. Show
 * and Hide toggle rootObject when it is assigned, and otherwise this GameObject itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomerOrderBubbleUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject rootObject;
    [SerializeField] private Image orderIconImage;

    private bool isShowing;

    private void Awake()
    {
        // If Show activated this object before its first Awake, isShowing is already true and the
        // bubble is not hidden again.
        if (!isShowing)
        {
            Hide();
        }
    }

    public void Show(MenuItemData menuItem)
    {
        if (menuItem == null)
        {
            Hide();
            return;
        }

        if (orderIconImage != null)
        {
            orderIconImage.sprite = menuItem.icon;
        }

        isShowing = true;

        if (rootObject != null)
        {
            rootObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    public void Hide()
    {
        isShowing = false;

        if (rootObject != null)
        {
            rootObject.SetActive(false);
            return;
        }

        // With no root assigned, hiding deactivates this component's own GameObject.
        gameObject.SetActive(false);
    }
}
