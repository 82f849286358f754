// Stand-in for the Unity engine (no rendering): Application, the game's data folder.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>Where the game keeps its files.</summary>
    public static class Application
    {
        /// <summary>Environment variable that points persistentDataPath elsewhere (tests, separate runs).</summary>
        internal const string PersistentDataPathVariable = "UNITY_PERSISTENT_DATA_PATH";

        /// <summary>
        /// A writable folder kept between runs: $UNITY_PERSISTENT_DATA_PATH when set, otherwise
        /// "unity-standin/persistent" under the machine's temp folder. Created when missing.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
