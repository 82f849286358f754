/*
 * Finds a table that can seat a given customer group by scanning its table list in order and
 * returning the first whose CanSeatGroup accepts it. An empty list is filled by searching the
 * scene for TableStation components, on Awake and again at lookup time.
 */
using UnityEngine;

public class TableManager : MonoBehaviour
{
    [Header("Tables")]
    [SerializeField] private TableStation[] tables;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = false;

    private void Awake()
    {
        if (tables == null || tables.Length == 0)
        {
            RefreshTables();
        }
    }

    public void RefreshTables()
    {
        // FindObjectsSortMode.None gives no defined order, so which free table wins is unspecified
        // for a list filled this way.
        tables = Object.FindObjectsByType<TableStation>(FindObjectsSortMode.None);
    }

    public bool TryGetAvailableTableForGroup(CustomerGroup group, out TableStation table)
    {
        table = null;

        if (group == null)
            return false;

        if (tables == null || tables.Length == 0)
        {
            RefreshTables();
        }

        // First match wins and null entries are skipped; the table is only found here, and the
        // caller must still assign the group.
        for (int i = 0; i < tables.Length; i++)
        {
            if (tables[i] == null)
                continue;

            if (tables[i].CanSeatGroup(group))
            {
                table = tables[i];
                Log($"Mesa disponible para grupo de {group.GroupSize}: {table.name}");
                return true;
            }
        }

        Log($"No hay mesa disponible para grupo de {group.GroupSize}");
        return false;
    }

    private void Log(string message)
    {
        if (!debugLogs)
            return;

        Debug.Log("[TableManager] " + message, this);
    }
}
