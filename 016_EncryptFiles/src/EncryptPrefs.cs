/*
 * Tool preferences whose static FolderPrefs gives MainPanel the output folder for both encrypt and
 * decrypt results.
 */
using ToolboxCommon;

namespace EncryptFiles {
	[ToolName("EncryptFiles")]
	public class EncryptPrefs : ToolPreferences {

		public EncryptPrefs() { }

		public static FolderPreferences FolderPrefs { get; } = new FolderPreferences(PreferencesOutputFolders.EncryptFiles, Utils.getCurrentToolName());

	}
}
