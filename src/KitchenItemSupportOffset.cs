using System;
using UnityEngine;

/// <summary>
/// Local pose of a kitchen item on one kind of holder, overriding the counter pose there.
/// </summary>
[Serializable]
public class KitchenItemSupportOffset
{
    public KitchenGameplaySupportType supportType;
    public Vector3 localPosition;
    public Vector3 localRotation;
}
