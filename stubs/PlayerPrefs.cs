// Stand-in for the Unity engine (no rendering): PlayerPrefs, small settings kept in a file.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Key/value settings. Save writes them to PlayerPrefs.json in Application.persistentDataPath;
    /// they are read back from there on first use (again after EngineLoop.Reset or when the folder
    /// changes).
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        private static Dictionary<string, float> values;
        private static string loadedFolder;

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        /// <summary>The stored float, 0 when the key is missing.</summary>
        public static float GetFloat(string key)
        {
            float value;
            return Values.TryGetValue(key, out value) ? value : 0f;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        /// <summary>Writes every key to disk.</summary>
        public static void Save()
        {
            string json = JsonSerializer.Serialize(Values);
            File.WriteAllText(Path.Combine(loadedFolder, FileName), json);
        }

        /// <summary>Drops the in-memory copy; the next use reads the file again.</summary>
        internal static void ResetCache()
        {
            values = null;
            loadedFolder = null;
        }

        private static Dictionary<string, float> Values
        {
            get
            {
                string folder = Application.persistentDataPath;
                if (values != null && folder == loadedFolder)
                    return values;

                values = new Dictionary<string, float>();
                loadedFolder = folder;
                string file = Path.Combine(folder, FileName);
                if (File.Exists(file))
                {
                    try
                    {
                        Dictionary<string, float> stored = JsonSerializer.Deserialize<Dictionary<string, float>>(File.ReadAllText(file));
                        if (stored != null)
                            values = stored;
                    }
                    catch (JsonException)
                    {
                        Debug.LogWarning("[PlayerPrefs] Unreadable " + file + ", starting empty.");
                    }
                }
                return values;
            }
        }
    }
}
