/*
 * Other is -1, so Desktop through Original take 0 to 6 and MAX is 7, their count.
 */
namespace ToolboxCommon {
    public enum KnownFolders{
        Other = -1,
        Desktop,
        Documents,
        Downloads,
        Pictures,
        Videos,
        ITunes,
        Original,
        MAX
    }
}
