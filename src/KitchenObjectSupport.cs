using UnityEngine;

/// <summary>
/// Says which kind of support a floor piece is, so countertop items can check they may stand on it.
/// </summary>
public class KitchenObjectSupport : MonoBehaviour
{
    public KitchenSupportType supportType = KitchenSupportType.Counter;
}
