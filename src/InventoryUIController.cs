using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Build-mode inventory panel: open only while the inventory input is held, showing the current
/// item's name and icon. Placement only previews and places while this panel is open.
/// </summary>
public class InventoryUIController : HoldOpenPanelBase
{
    [Header("References")]
    [SerializeField] private InputReader inputReader;
    [SerializeField] private PlacementInventory inventory;

    [Header("UI")]
    [SerializeField] private GameObject panelRoot;
    [SerializeField] private TMP_Text itemNameText;
    [SerializeField] private Image itemIconImage;
    [SerializeField] private string emptyText = "Inventario vacío";

    private bool isOpen;

    public override bool IsOpen => isOpen;

    private void Awake()
    {
        if (inventory == null)
        {
            inventory = FindFirstObjectByType<PlacementInventory>();
        }

        SetPanelActive(false);
    }

    private void OnEnable()
    {
        if (inputReader != null)
        {
            inputReader.InventoryStartedEvent += HandleInventoryStarted;
            inputReader.InventoryCanceledEvent += HandleInventoryCanceled;
        }
    }

    private void OnDisable()
    {
        if (inputReader != null)
        {
            inputReader.InventoryStartedEvent -= HandleInventoryStarted;
            inputReader.InventoryCanceledEvent -= HandleInventoryCanceled;
        }

        ClosePanel();
    }

    /// <summary>
    /// Refreshed every frame while open, so selection changes and placements show at once. Leaving
    /// build mode closes the panel even if the release was never reported.
    /// </summary>
    private void Update()
    {
        if (!isOpen)
            return;

        if (GameModeManager.Instance != null && GameModeManager.Instance.IsServiceMode)
        {
            ClosePanel();
            return;
        }

        RefreshCurrentItem();
    }

    public override void OpenPanel()
    {
        if (isOpen)
            return;

        isOpen = true;
        SetPanelActive(true);
        RefreshCurrentItem();
    }

    public override void ClosePanel()
    {
        if (!isOpen)
            return;

        isOpen = false;
        SetPanelActive(false);
        OnPanelClosed();
    }

    /// <summary>
    /// Clears the shown item, so reopening never flashes a stale one.
    /// </summary>
    public override void OnPanelClosed()
    {
        if (itemNameText != null)
        {
            itemNameText.text = string.Empty;
        }

        if (itemIconImage != null)
        {
            itemIconImage.sprite = null;
            itemIconImage.enabled = false;
        }
    }

    private void HandleInventoryStarted()
    {
        if (GameModeManager.Instance != null && GameModeManager.Instance.IsServiceMode)
            return;

        OpenPanel();
    }

    private void HandleInventoryCanceled()
    {
        ClosePanel();
    }

    private void RefreshCurrentItem()
    {
        ShopItemData item = inventory != null ? inventory.GetCurrentItem() : null;

        if (itemNameText != null)
        {
            itemNameText.text = item != null ? item.itemName : emptyText;
        }

        if (itemIconImage != null)
        {
            Sprite icon = item != null ? item.icon : null;
            itemIconImage.sprite = icon;
            itemIconImage.enabled = icon != null;
        }
    }

    private void SetPanelActive(bool active)
    {
        if (panelRoot != null)
        {
            panelRoot.SetActive(active);
        }
    }
}
