/*
 * Trigger volume that tells a customer's CustomerGroup when one of the customer's colliders enters
 * it.
 */
using UnityEngine;

public class CustomerExitTrigger : MonoBehaviour
{
    [Header("Debug")]
    [SerializeField] private bool debugLogs;

    private void OnTriggerEnter(Collider other)
    {
        // Searching parents lets colliders on child objects of the customer count.
        CustomerController customer = other.GetComponentInParent<CustomerController>();
        if (customer == null)
        {
            return;
        }

        // Customers without a parent group are ignored.
        CustomerGroup group = customer.GetComponentInParent<CustomerGroup>();
        if (group == null)
        {
            return;
        }

        // Notifica al grupo
        group.NotifyCustomerReachedExit(customer);

        Log($"Cliente detectado en salida: {customer.name}");
    }

    private void Log(string message)
    {
        if (!debugLogs)
        {
            return;
        }

        Debug.Log($"[CustomerExitTrigger] {message}", this);
    }
}
