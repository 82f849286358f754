/*
 * Each frame, stores the grid cell in front of this object, as the GridManager computes it from
 * position and facing.
 */
using UnityEngine;

public class PlayerGridDetector : MonoBehaviour
{
    [Header("References")]
    public GridManager grid;

    [Header("Runtime Data")]
    public Vector2Int currentFrontCell;

    private void Update()
    {
        currentFrontCell = grid.GetCellInFront(transform.position, transform.forward);
    }
}
