/*
 * Drives one customer's NavMeshAgent movement, arrival detection and Animator parameters, and
 * shows or hides its order and queue-patience bubbles. GoToPosition switches the state to Walking
 * and sets a destination. Update then polls CheckArrival every frame until the agent is close
 * enough and nearly stopped, at which point it halts the agent, snaps to the stored rotation and
 * switches to ArrivedAtDestination. SetSitting and SetEating keep the sitting and eating flags
 * consistent, and those flags go to the Animator together with a speed that is non-zero only while
 * Walking. Unassigned components are looked up in children when first needed.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
public class CustomerController : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float arriveDistance = 0.15f;

    [Header("Animation")]
    [SerializeField] private Animator animator;
    [SerializeField] private string speedParameterName = "Speed";
    [SerializeField] private string isSittingParameterName = "IsSitting";
    [SerializeField] private string isEatingParameterName = "IsEating";
    /// <summary>
    /// Passed to the damped Animator.SetFloat overload, so Speed eases toward its target instead of
    /// jumping.
    /// </summary>
    [SerializeField] private float animationDampTime = 0.08f;

    [Header("Order Bubble")]
    [SerializeField] private CustomerOrderBubbleUI orderBubbleUI;

    [Header("Queue Patience Bubble")]
    [SerializeField] private CustomerQueuePatienceUI queuePatienceUI;

    [Header("Debug")]
    [SerializeField] private bool debugLogs;

    private NavMeshAgent agent;
    private CustomerState state;
    /// <summary>
    /// Stored by GoToPosition and applied only when CheckArrival detects arrival;
    /// SetArrivedAtDestination does not apply it.
    /// </summary>
    private Quaternion targetRotation;

    /// <summary>
    /// Local copies of the Animator bools, resent on every UpdateAnimationParameters call.
    /// </summary>
    private bool isSittingAnimation;
    private bool isEatingAnimation;

    /// <summary>
    /// True whether arrival came from CheckArrival or from an external SetArrivedAtDestination or
    /// SetSeated call.
    /// </summary>
    public bool HasArrived => state == CustomerState.ArrivedAtDestination;
    public CustomerState State => state;

    private void Awake()
    {
        // References are resolved first so the hide calls and the initial animation update can
        // find their components.
        ResolveReferences();
        HideOrderBubble();
        HideQueuePatience();

        // El clip por defecto del Animator es idle single, así que arrancamos con Speed = 0.
        UpdateAnimationParameters(0f);
    }

    private void Update()
    {
        // Arrival is polled only while walking, so a customer put in place by
        // SetArrivedAtDestination is never re-evaluated.
        if (state == CustomerState.Walking)
        {
            CheckArrival();
        }

        // Runs every frame, because the damped Speed value only converges through repeated
        // SetFloat calls.
        UpdateAnimationFromAgent();
    }

    public void GoToPosition(Vector3 position, Quaternion rotation)
    {
        // Fetched here as well, so a call made while the reference is still unresolved still has
        // an agent to drive.
        if (agent == null)
        {
            agent = GetComponent<NavMeshAgent>();
        }

        targetRotation = rotation;
        state = CustomerState.Walking;

        // Clearing sitting also clears eating, so the customer walks without either pose.
        SetSitting(false);
        SetEating(false);

        // Undoes the stop set on arrival; without this, the new destination would not be followed.
        agent.isStopped = false;
        agent.SetDestination(position);

        Log("Moviéndose con NavMesh");
    }

    /// <summary>
    /// Forces arrival without any distance check and without applying targetRotation.
    /// </summary>
    public void SetArrivedAtDestination()
    {
        state = CustomerState.ArrivedAtDestination;

        if (agent != null)
        {
            agent.isStopped = true;
            agent.ResetPath();
        }

        UpdateAnimationParameters(0f);
    }

    /// <summary>
    /// Only marks arrival. The sitting animation must be turned on separately through SetSitting.
    /// </summary>
    public void SetSeated()
    {
        SetArrivedAtDestination();
    }

    public void SetSitting(bool value)
    {
        isSittingAnimation = value;

        // Eating implies sitting, and standing up clears eating, so eating can never be on while
        // sitting is off.
        if (!value)
        {
            isEatingAnimation = false;
        }

        UpdateAnimationFromAgent();
    }

    public void SetEating(bool value)
    {
        isEatingAnimation = value;

        // Turning eating on forces sitting on, but turning eating off leaves sitting unchanged.
        if (value)
        {
            isSittingAnimation = true;
        }

        UpdateAnimationFromAgent();
    }

    public void ShowOrderBubble(MenuItemData menuItem)
    {
        if (orderBubbleUI == null)
        {
            ResolveReferences();
        }

        if (orderBubbleUI == null)
        {
            Debug.LogWarning($"[CustomerController:{name}] No se encontró CustomerOrderBubbleUI en hijos.", this);
            return;
        }

        // A null item hides the bubble, so a previous order is not left on screen.
        if (menuItem == null)
        {
            Debug.LogWarning($"[CustomerController:{name}] ShowOrderBubble recibido con menuItem NULL.", this);
            orderBubbleUI.Hide();
            return;
        }

        Log($"ShowOrderBubble -> {menuItem.itemName} | Icon: {(menuItem.icon != null ? menuItem.icon.name : "NULL")}");
        orderBubbleUI.Show(menuItem);
    }

    public void HideOrderBubble()
    {
        if (orderBubbleUI == null)
        {
            ResolveReferences();
        }

        if (orderBubbleUI != null)
        {
            orderBubbleUI.Hide();
        }
    }

    public void ShowQueuePatience()
    {
        if (queuePatienceUI == null)
        {
            ResolveReferences();
        }

        if (queuePatienceUI != null)
        {
            queuePatienceUI.Show();
        }
    }

    public void HideQueuePatience()
    {
        if (queuePatienceUI == null)
        {
            ResolveReferences();
        }

        if (queuePatienceUI != null)
        {
            queuePatienceUI.Hide();
        }
    }

    public void SetQueuePatienceProgress(float value01)
    {
        // Unlike Show and Hide, this does not retry ResolveReferences, so it does nothing until
        // the UI has been found.
        if (queuePatienceUI != null)
        {
            queuePatienceUI.SetProgress(value01);
        }
    }

    public void SetQueuePatienceGreen()
    {
        if (queuePatienceUI != null)
        {
            queuePatienceUI.SetGreen();
        }
    }

    public void SetQueuePatienceOrange()
    {
        if (queuePatienceUI != null)
        {
            queuePatienceUI.SetOrange();
        }
    }

    private void ResolveReferences()
    {
        if (agent == null)
        {
            agent = GetComponent<NavMeshAgent>();
        }

        if (animator == null)
        {
            // Passing true includes inactive children, so bubble objects that start disabled are
            // still found.
            animator = GetComponentInChildren<Animator>(true);
        }

        if (orderBubbleUI == null)
        {
            orderBubbleUI = GetComponentInChildren<CustomerOrderBubbleUI>(true);
        }

        if (queuePatienceUI == null)
        {
            queuePatienceUI = GetComponentInChildren<CustomerQueuePatienceUI>(true);
        }

        Log($"Referencias -> Animator: {(animator != null ? animator.name : "NULL")} | OrderBubbleUI: {(orderBubbleUI != null ? orderBubbleUI.name : "NULL")} | QueuePatienceUI: {(queuePatienceUI != null ? queuePatienceUI.name : "NULL")}");
    }

    private void CheckArrival()
    {
        if (agent == null)
        {
            return;
        }

        // remainingDistance is not meaningful while the path is still being computed, so the check
        // waits.
        if (agent.pathPending)
        {
            return;
        }

        // Example: with stoppingDistance 0 and arriveDistance 0.15 the threshold is 0.15; with
        // stoppingDistance 0.5 it is 0.5.
        if (agent.remainingDistance > Mathf.Max(agent.stoppingDistance, arriveDistance))
        {
            return;
        }

        // While the agent still has a path and moves faster than 0.1 units/s (sqrMagnitude 0.01),
        // it is still braking. Without a path, arrival is accepted at any velocity.
        if (agent.hasPath && agent.velocity.sqrMagnitude > 0.01f)
        {
            return;
        }

        ArriveAtDestination();
    }

    private void ArriveAtDestination()
    {
        if (agent != null)
        {
            agent.isStopped = true;
            agent.ResetPath();
        }

        // The facing is snapped instantly, without interpolation.
        transform.rotation = targetRotation;

        state = CustomerState.ArrivedAtDestination;
        UpdateAnimationParameters(0f);

        Log("Destino alcanzado");
    }

    private void UpdateAnimationFromAgent()
    {
        // With no agent, speed 0 and the current bool flags are still sent.
        if (agent == null)
        {
            UpdateAnimationParameters(0f);
            return;
        }

        float speed01 = 0f;

        // Sólo permitimos la animación de caminar mientras el cliente realmente se está moviendo
        // hacia su destino. Cuando está quieto, el Animator debe volver a Idle aunque exista
        // una velocidad residual pequeña por suavizado/frenado del NavMeshAgent.
        if (state == CustomerState.Walking && agent.speed > 0f)
        {
            // Example: velocity 1.75 with agent.speed 3.5 gives 0.5; any overshoot above the agent
            // speed is clamped to 1.
            speed01 = Mathf.Clamp01(agent.velocity.magnitude / agent.speed);
        }

        UpdateAnimationParameters(speed01);
    }

    private void UpdateAnimationParameters(float speed01)
    {
        if (animator == null)
        {
            return;
        }

        animator.SetFloat(speedParameterName, speed01, animationDampTime, Time.deltaTime);
        animator.SetBool(isSittingParameterName, isSittingAnimation);
        animator.SetBool(isEatingParameterName, isEatingAnimation);
    }

    private void Log(string message)
    {
        if (!debugLogs)
        {
            return;
        }

        Debug.Log($"[CustomerController:{name}] {message}", this);
    }
}
