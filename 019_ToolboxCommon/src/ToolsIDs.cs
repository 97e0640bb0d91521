using System;
namespace ToolboxCommon
{
    /// <summary>
    /// An ID is also the module's file name: getModulePathById turns "Archive" into Archive.exe in
    /// the install folder.
    /// </summary>
    public static class ToolsIDs
    {
        // Application Launcher ----------------------------------------------------------------------------
        public const string Archive = "Archive";
        public const string BarcodeGenerator = "BarcodeGenerator";
        public const string BarcodeReader = "BarcodeReader";
        public const string BreakTime = "BreakTime";
        public const string CaptureArea = "CaptureArea";
        public const string CaptureScreen = "CaptureScreen";
        public const string CaptureWindow = "CaptureWindow";
        public const string CleanDrive = "CleanDrive";
        public const string CloseApps = "CloseApps";
        public const string ConvertAudio = "ConvertAudio";
        public const string ConvertVideo = "ConvertVideo";
        public const string DisableCamera = "DisableCamera";
        public const string DoNotDisturb = "DoNotDisturb";
        public const string DoNotSleep = "DoNotSleep";
        public const string DownloadAudio = "DownloadAudio";
        public const string DownloadVideo = "DownloadVideo";
        public const string EjectVolumes = "EjectVolumes";
        public const string EncryptFiles = "EncryptFiles";
        public const string EnergySaver = "EnergySaver";
        public const string FindDuplicates = "FindDuplicates";
        public const string HideDesktop = "HideDesktop";
        public const string Launch = "Launch";
        public const string LockScreen = "LockScreen";
        public const string MeasureColor = "MeasureColor";
        public const string MuteMicrophone = "MuteMicrophone";
        public const string PresentationMode = "PresentationMode";
        public const string RecognizeText = "RecognizeText";
        public const string RecordArea = "RecordArea";
        public const string RecordAudio = "RecordAudio";
        public const string RecordScreen = "RecordScreen";
        public const string RecordWindow = "RecordWindow";
        public const string ResizeImages = "ResizeImages";
        public const string SleepTimer = "SleepTimer";
        public const string SwitchResolution = "SwitchResolution";
        public const string TakePhoto = "TakePhoto";
        public const string TakeVideo = "TakeVideo";
        public const string TransformText = "TransformText";
        public const string Unarchive = "Unarchive";
        public const string UnitConverter = "UnitConverter";
        public const string VerifyChecksum = "VerifyChecksum";
        public const string WindowOnTop = "WindowOnTop";
        public const string NetworkUsage = "NetworkUsage";

        // other
        public const string ToolboxAgent = "ObvitorToolbox";

        // Groups
        public static class Groups
        {
            public const string TakeScreenshots = "Take Screenshots";
        }

        /// <summary>
        /// GetFileNameWithoutExtension drops any directory and the text after the last dot.
        /// Example: "sub\Foo.dll" resolves to Foo.exe in the install folder.
        /// </summary>
        static public string getModulePathById(string toolID)
        {
            string modulesFolder = Utils.getInstallLocation();
            string fileName = System.IO.Path.GetFileNameWithoutExtension(toolID) + ".exe";
            return System.IO.Path.Combine(modulesFolder, fileName);
        }

        /// <summary>
        /// Runs in a separate AppDomain. This method should be called to get localized
        /// tool name. The approach ensures unloading of resources, assemblies etc from the application.
        /// Note: Here we couldn't execute all logic to get 'toolName' as we don't have the info on the run-time.
        /// That's why I simply load types from the resource assembly and look for '.*Strings' objects which 
        /// by all tool modules have the 'toolName' property used for localization. This approach is the most efficient.
        /// </summary>
        /// <param name="toolID">The tool ID (folder)</param>
        /// <returns>The localized tool name</returns>
        static public string getLocalizedToolNameById(string toolID)
        {
            string path = getModulePathById(toolID);
            // The callback has no return value, so the path goes in and the name comes out through
            // domain data slots.
            AppDomain appDomain = AppDomain.CreateDomain("ToolNameExtractorDomain");
            appDomain.SetData("path", path);
            // Every exception is caught inside the callback, so DoCallBack returns normally.
            appDomain.DoCallBack(extractToolNameCrossDomain);
            // Null when the module failed to load or has no matching type or property.
            string toolName = appDomain.GetData("toolName") as string;
            // Unloaded only after the string has been copied into this domain.
            AppDomain.Unload(appDomain);
            return toolName;
        }

        /// <summary>
        /// Performs 'toolName' extraction. The approach ensures unloading of resources, assemblies etc from the application.
        /// Note: Here we couldn't execute all logic to get 'toolName' as we don't have the info on the run-time.
        /// That's why I simply load types from the resource assembly and look for '.*Strings' objects which 
        /// by all tool modules have the 'toolName' property used for localization. This approach is the most efficient.
        /// </summary>
        static private void extractToolNameCrossDomain()
        {
            try
            {
                string assemblyLocation = AppDomain.CurrentDomain.GetData("path") as string;
                Type[] types = System.Reflection.Assembly.LoadFrom(assemblyLocation).GetTypes();

                // get the first resource object which is '.*Strings'
                Type resources = null;
                foreach (Type type in types)
                {
                    // Takes the first match in GetTypes order, so when several types end in
                    // "Strings", that order decides which is used.
                    if (type.Name.EndsWith("Strings"))
                    {
                        resources = type;
                        break;
                    }
                }

                if (resources != null)
                {
                    //Note: For this case we need to get the localized property info.
                    System.Reflection.PropertyInfo toolNameProp = resources.GetProperty("toolName");
                    if (toolNameProp != null)
                    {
                        // The target is null because toolName is static. A value that is not a
                        // string reads back as null in getLocalizedToolNameById.
                        AppDomain.CurrentDomain.SetData("toolName", toolNameProp.GetValue(null, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, null, System.Globalization.CultureInfo.CurrentUICulture));
                    }
                }
            }
            catch (Exception err1)
            {
                Logging.PTLog("Extract tool name fail: {0}",err1);
            }
        }
    }
}
