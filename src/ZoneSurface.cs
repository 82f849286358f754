/*
 * Marks grid cells under its renderer bounds with a zone and a blocked flag.
 */
using UnityEngine;

public class ZoneSurface : MonoBehaviour
{
    public GridZoneType zoneType;
    public bool blocked = true;
}
