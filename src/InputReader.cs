/*
 * Wraps the PlayerControls actions in a shared asset and turns their callbacks into plain C#
 * events for game code. Each Enable method leaves exactly one of the gameplay, build mode and UI
 * maps active. The asset also remembers whether gameplay or build mode was last used, so
 * EnablePreviousPlayerMode can return there after UI closes. Controls are created lazily on first
 * use, and the asset switches to build mode whenever it is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

[CreateAssetMenu(fileName = "InputReader", menuName = "Input/Input Reader")]
public class InputReader : ScriptableObject,
    PlayerControls.IPlayerGameplayActions,
    PlayerControls.IPlayerBuildModeActions,
    PlayerControls.IUIActions
{   
    /// <summary>
    /// Created once by EnsureControls; all three of its maps call back into this object.
    /// </summary>
    private PlayerControls controls;

    /// <summary>
    /// True only between EnableUI and the next call to EnableGameplay, EnableBuildMode or
    /// DisableAll.
    /// </summary>
    private bool uiModeActive = false;

    /// <summary>
    /// EnableUI and DisableAll leave this unchanged, so it still names the player mode that was
    /// active before UI opened.
    /// </summary>
    private PlayerInputMode lastPlayerInputMode = PlayerInputMode.BuildMode;

    /* event */
    public event Action<Vector2> MoveEvent;
    public event Action InteractEvent;
    public event Action InteractStartedEvent;
    public event Action InteractCanceledEvent;
    public event Action PlaceEvent;
    public event Action DropEvent;
    public event Action DashEvent;
    public event Action InventoryEvent;
    public event Action InventoryStartedEvent;
    public event Action InventoryCanceledEvent;
    public event Action ShopEvent;
    public event Action ShopStartedEvent;
    public event Action ShopCanceledEvent;
    public event Action CancelEvent;

    public event Action PauseEvent;
    public event Action UIBackEvent;
    public event Action UIPauseEvent;

    public event Action NextItemEvent;
    public event Action PreviousItemEvent;
    public event Action RotateEvent;

    public PlayerInputMode LastPlayerInputMode => lastPlayerInputMode;

    public bool UIModeActive => uiModeActive;

    private void OnEnable()
    {
        EnsureControls();
        EnableBuildMode();
        Debug.Log("[InputReader] OnEnable -> BuildMode activo");
    }

    private void OnDisable()
    {
        if (controls != null)
        {
            controls.Disable();
        }
    }

    public void EnableGameplay() 
    {
        EnsureControls();

        // The other two maps are disabled first, which leaves gameplay as the only map raising
        // callbacks.
        controls.UI.Disable();
        controls.PlayerBuildMode.Disable();
        controls.PlayerGameplay.Enable();
        
        lastPlayerInputMode = PlayerInputMode.Gameplay;
        uiModeActive = false;

        Debug.Log("[InputReader] EnableGameplay()");
    }
    
    public void EnableBuildMode() 
    {
        EnsureControls();

        controls.UI.Disable();
        controls.PlayerGameplay.Disable();
        controls.PlayerBuildMode.Enable();

        lastPlayerInputMode = PlayerInputMode.BuildMode;
        uiModeActive = false;

        Debug.Log("[InputReader] EnableBuildMode()");
    }
    
    public void EnableUI() 
    {
        EnsureControls();

        controls.PlayerGameplay.Disable();
        controls.PlayerBuildMode.Disable();
        controls.UI.Enable();

        uiModeActive = true;

        Debug.Log("[InputReader] EnableUI()");
    }

    public void EnablePreviousPlayerMode()
    {
        // Any value other than Gameplay, including the initial default, restores build mode.
        if (lastPlayerInputMode == PlayerInputMode.Gameplay)
        {
            EnableGameplay();
        }
        else
        {
            EnableBuildMode();
        }
    }
    
    public void DisableAll()
    {
        EnsureControls();

        controls.PlayerGameplay.Disable();
        controls.PlayerBuildMode.Disable();
        controls.UI.Disable();

        uiModeActive = false;

        Debug.Log("[InputReader] DisableAll()");
    }

    private void EnsureControls()
    {
        if (controls != null)
        {
            return;
        }

        // Callbacks are registered right after creation. Since controls is only assigned while it
        // is null, handlers are never registered twice.
        controls = new PlayerControls();
        
        controls.PlayerGameplay.SetCallbacks(this);
        controls.PlayerBuildMode.SetCallbacks(this);
        controls.UI.SetCallbacks(this);
    }

    // PlayerGameplay

    public void OnMove(InputAction.CallbackContext context)
    {
        // This is forwarded on every phase, including canceled, so listeners also receive the
        // value at release.
        MoveEvent?.Invoke(context.ReadValue<Vector2>());
    }

    public void OnInteract(InputAction.CallbackContext context)
    {
        // Each phase maps to its own event, so listeners can react separately to the press
        // starting, completing and being canceled.
        if (context.started) InteractStartedEvent?.Invoke();
        if (context.performed) InteractEvent?.Invoke();
        if (context.canceled) InteractCanceledEvent?.Invoke();
    }
    
    public void OnPlace(InputAction.CallbackContext context)
    {
        // Only the performed phase is forwarded, and started and canceled are dropped, as in Drop
        // and Dash below.
        if (context.performed) PlaceEvent?.Invoke();
    }

    public void OnDrop(InputAction.CallbackContext context)
    {
        if (context.performed) DropEvent?.Invoke();
    }
    
    public void OnDash(InputAction.CallbackContext context)
    {
        if (context.performed) DashEvent?.Invoke();
    }

    public void OnInventory(InputAction.CallbackContext context)
    {
        // Every phase is logged and then forwarded as separate started, performed and canceled
        // events, the same as Shop below.
        Debug.Log("[InputReader] Inventory phase: " + context.phase);

        if (context.started) 
        {
            Debug.Log("[InputReader] Inventory STARTED");
            InventoryStartedEvent?.Invoke();
        }
        
        if (context.performed)
        {
            Debug.Log("[InputReader] Inventory PERFORMED");
            InventoryEvent?.Invoke();
        }
        
         if (context.canceled)
        {
            Debug.Log("[InputReader] Inventory CANCELED");
            InventoryCanceledEvent?.Invoke();
        }
    }
    
    public void OnShop(InputAction.CallbackContext context)
    {
        Debug.Log("[InputReader] Shop phase: " + context.phase);

        if (context.started)
        {
            Debug.Log("[InputReader] Shop STARTED");
            ShopStartedEvent?.Invoke();
        }
        
        if (context.performed)
        {
            Debug.Log("[InputReader] Shop PERFORMED");
            ShopEvent?.Invoke();
        }

        if (context.canceled)
        {
            Debug.Log("[InputReader] Shop CANCELED");
            ShopCanceledEvent?.Invoke();
        }
    }

    public void OnPause(InputAction.CallbackContext context)
    {
        // Pause reacts only to the performed phase.
        if (!context.performed)
        {
            return;
        }

        // This handler can be reached from more than one action map, so the map name decides the
        // event. The UI map raises UIPauseEvent alone, and any other map raises PauseEvent
        // followed by CancelEvent.
        if (context.action.actionMap.name == "UI")
        {
            UIPauseEvent?.Invoke();
            return;
        }

        PauseEvent?.Invoke();
        CancelEvent?.Invoke();
    }

    public void OnNextItem(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            NextItemEvent?.Invoke();
        }
    }

    public void OnPreviousItem(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            PreviousItemEvent?.Invoke();
        }
    }

    public void OnRotate(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            RotateEvent?.Invoke();
        }
    }

    // UI

    public void OnBack(InputAction.CallbackContext context)
    {
        // Back is forwarded only on the performed phase.
        if (context.performed)
        {
            UIBackEvent?.Invoke();
        }
    }

}
