// Stand-in for the Unity engine's device side (Input, SystemInfo). The host sets the pointer position.
using System;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
    }

    public static class SystemInfo
    {
        /// <summary>A per-device id: kept in the persistent data folder so every start of the program sees the same one.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = System.IO.Path.Combine(Application.persistentDataPath, "deviceUniqueIdentifier");
                if (!System.IO.File.Exists(file))
                {
                    System.IO.Directory.CreateDirectory(Application.persistentDataPath);
                    System.IO.File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                }
                return System.IO.File.ReadAllText(file).Trim();
            }
        }
    }
}
