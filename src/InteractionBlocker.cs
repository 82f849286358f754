using UnityEngine;

/// <summary>
/// Has no members, so adding it changes nothing at runtime.
/// </summary>
public class InteractionBlocker : MonoBehaviour
{
    
}
