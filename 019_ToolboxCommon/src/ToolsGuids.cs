/*
 * Holds one fixed Guid per tool, each parsed from a literal when the class is first used, so every
 * run and process computes the same value for a tool. Every tool constant in ToolsIDs, other than
 * the agent entry, has a field of the same name here, so code holding a tool's name can reach its
 * Guid. The values are opaque identifiers that matter only through equality.
 */
using System;
namespace ToolboxCommon
{
    /// <summary>
    /// These are static fields rather than constants because a Guid cannot be a C# constant, so
    /// callers read them from the class at run time.
    /// </summary>
    public static class ToolsGuids
    {
        /// <summary>
        /// Values are compared with Guid equality, so letter case in the literals does not matter.
        /// Two fields sharing a value would make their tools indistinguishable, so check the whole
        /// list before adding one.
        /// </summary>
        public static Guid Archive = new Guid("{40443AE8-78D3-4BA9-85BD-45828CA32705}");
        public static Guid BarcodeGenerator = new Guid("{3F263431-FE66-4166-9B41-E917B370801A}");
        public static Guid BarcodeReader = new Guid("{068F98CE-9688-4BD4-BFEE-DC6AE51024CA}");
        public static Guid CaptureArea = new Guid("{6234532F-F5AF-4F16-AE3F-68D6BBEB9E3A}");
        public static Guid CaptureScreen = new Guid("{473245E2-977A-4CFD-8F63-7B0D7EC0A82D}");
        public static Guid CaptureWindow = new Guid("{D511F092-E8D6-405F-A352-66D083162CEA}");
        public static Guid CleanDrive = new Guid("{C7DFE3B1-8871-49ED-A1F8-DBAD8EB86E63}");
        public static Guid ConvertAudio = new Guid("{4E09B310-4428-4A9C-AF17-7DD4DF4EB467}");
        public static Guid ConvertVideo = new Guid("{D7247263-C484-4759-9DD8-EE8F32A5DB6B}");
        public static Guid DisableCamera = new Guid("{4D815A12-21C0-4348-A701-75DD02F761FD}");
        public static Guid DoNotDisturb = new Guid("{F7484A96-6CA4-43B3-BDC1-92E5AA71973C}");
        public static Guid DoNotSleep = new Guid("{F019315D-FAD0-427A-BCC7-45F43FB39D9C}");
        public static Guid DownloadAudio = new Guid("{A40E7B3B-4444-46AE-94ED-88B968B1B29C}");
        public static Guid DownloadVideo = new Guid("{63B7E4DE-C28F-495D-8F79-DB5B72E9170B}");
        public static Guid EjectVolumes = new Guid("{1603256D-8B30-47E2-A523-8AB675C323B4}");
        public static Guid EncryptFiles = new Guid("{69EBABD6-8C64-4175-8CD7-7E213B27E5CB}");
        public static Guid FindDuplicates = new Guid("{8F01E2A3-83B5-4F94-A1C5-8B0F58FEFC5A}");
        public static Guid HideDesktop = new Guid("{2FEC10E5-5BEB-4BDD-99FD-9F6A07CE47A2}");
        public static Guid Launch = new Guid("{F57FF112-8FE1-4D62-83E9-204793C47A4F}");
        public static Guid LockScreen = new Guid("{C7C09073-BD30-4F95-AB13-44EC1616BBE0}");
        public static Guid MeasureColor = new Guid("{D1D3E560-68B4-4A60-B2DB-1462481F4B96}");
        public static Guid MuteMicrophone = new Guid("{21C8FA5E-892D-4F6D-8B99-3AF93695F251}");
        public static Guid PresentationMode = new Guid("{DF646979-E9EB-4BCF-9418-DB1779C4C511}");
        public static Guid RecognizeText = new Guid("{9FEA2A0A-7F36-44A8-8C10-F96A033122E4}");
        public static Guid RecordAudio = new Guid("{37B1864D-29BA-4476-96C0-4CE8DF52C96A}");
        public static Guid RecordArea = new Guid("{8B9E25C9-0287-49C6-8C8A-62DF6805CBB4}");
        public static Guid RecordScreen = new Guid("{B792F889-2A6E-42E8-9A7F-BDFB2955439A}");
        public static Guid RecordWindow = new Guid("{6E6DFD80-3B07-4BFE-B9F9-AE64D2F5C4BF}");
        public static Guid ResizeImages = new Guid("{F01D7C4C-A206-4029-8610-A31BB423AD70}");
        public static Guid SleepTimer = new Guid("{87D98A9F-FEA4-48E3-812F-A6E84FDC7305}");
        /// <summary>
        /// This literal has no braces; the Guid constructor accepts both forms and yields the same
        /// value either way.
        /// </summary>
        public static Guid SwitchResolution = new Guid("99FC24BF-1509-4AB0-BC53-EA6BF173EBA2");
        public static Guid TakePhoto = new Guid("{272251C5-3235-4237-A552-FEB403EB0633}");
        public static Guid TakeVideo = new Guid("{2F2B44C5-DD60-42F5-8D0A-735E24E676D5}");
        public static Guid TransformText = new Guid("{69C964CB-2AA8-480B-9FCF-BBC9B82580FF}");
        public static Guid Unarchive = new Guid("{BF5D83EB-4F2A-42CB-B3AB-A5F5C8ABE11F}");
        /// <summary>
        /// These three break the alphabetical order of the entries above.
        /// </summary>
        public static Guid EnergySaver = new Guid("{DF5E959D-350F-4282-95E3-C3C5EFF36049}");
        public static Guid BreakTime = new Guid("{49CDCB10-8DCB-48F4-A42E-3D2516CC2D05}");
        public static Guid WindowOnTop = new Guid("{AA42FA14-DAAB-444E-B113-A71030EDDA2C}");

        /// <summary>
        /// A further group of tools, set apart only by a blank line; placement has no effect on the
        /// values.
        /// </summary>
        public static Guid CloseApps = new Guid("{66E560D1-8CFD-4770-8726-F64CC0213137}");
        public static Guid UnitConverter = new Guid("{51092FE1-9D24-4C1E-AECE-480C76113619}");
        public static Guid VerifyChecksum = new Guid("{1BD36303-0B37-43CC-B385-0EF5DEC4DC28}");
        public static Guid NetworkUsage = new Guid("{F445F84D-344D-4DDF-958D-4F6758AC23E5}");
    }
}
