using UnityEngine;

/// <summary>
/// Knows each player's spawn cell and puts the players back there, standing still, when a new day
/// starts.
/// </summary>
public class PlayerSpawnManager : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GridManager gridManager;

    /// <summary>
    /// players[i] spawns on spawnCells[i]. With no players assigned, every PlayerMovement in the
    /// scene is used; a player without a cell gets the cell it stands on at Start.
    /// </summary>
    [Header("Players")]
    [SerializeField] private Transform[] players;
    [SerializeField] private Vector2Int[] spawnCells;
    [SerializeField] private float spawnRotationY;

    private void Start()
    {
        AutoFindReferences();
        FillMissingSpawnCells();
    }

    /// <summary>
    /// Moves each player to the centre of its spawn cell, keeping its height, facing spawnRotationY,
    /// with its rigidbody's motion cleared.
    /// </summary>
    public void ResetPlayersToSpawnCells()
    {
        AutoFindReferences();
        FillMissingSpawnCells();

        if (gridManager == null || players == null || spawnCells == null)
            return;

        int count = Mathf.Min(players.Length, spawnCells.Length);

        for (int i = 0; i < count; i++)
        {
            ResetPlayer(players[i], spawnCells[i]);
        }
    }

    private void ResetPlayer(Transform player, Vector2Int cell)
    {
        if (player == null)
            return;

        Vector3 position = gridManager.CellToWorld(cell);
        position.y = player.position.y;

        Rigidbody rb = player.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        player.position = position;
        player.rotation = Quaternion.Euler(0f, spawnRotationY, 0f);
    }

    private void FillMissingSpawnCells()
    {
        if (gridManager == null || players == null)
            return;

        if (spawnCells != null && spawnCells.Length >= players.Length)
            return;

        Vector2Int[] cells = new Vector2Int[players.Length];

        for (int i = 0; i < players.Length; i++)
        {
            if (spawnCells != null && i < spawnCells.Length)
                cells[i] = spawnCells[i];
            else if (players[i] != null)
                cells[i] = gridManager.WorldToCell(players[i].position);
        }

        spawnCells = cells;
    }

    private void AutoFindReferences()
    {
        if (gridManager == null)
        {
            gridManager = FindFirstObjectByType<GridManager>();
        }

        if (players != null && players.Length > 0)
            return;

        PlayerMovement[] movements = FindObjectsByType<PlayerMovement>(FindObjectsSortMode.None);
        players = new Transform[movements.Length];

        for (int i = 0; i < movements.Length; i++)
        {
            players[i] = movements[i].transform;
        }
    }
}
