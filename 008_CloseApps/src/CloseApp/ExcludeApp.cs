/*
 * Serializable record of an app's ID, name, executable path and stored icon path.
 */
using System;

namespace CloseApp
{
    [Serializable]
    public class ExcludeApp
    {
        public string AppID { get; set; }
        public string AppName { get; set; }
        public string FilePath { get; set; }
        public string IconPath { get; set; }
    }
}
