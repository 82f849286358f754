using UnityEngine;

/// <summary>
/// Marker with no members: a solid collider with this on itself or a parent blocks the player's
/// interactions through it.
/// </summary>
public class InteractionBlocker : MonoBehaviour
{
    
}
