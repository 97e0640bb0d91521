/*
 * Starts the encryption tool by passing its GUID, localized name and command-line arguments to
 * EntryPointBase.Start.
 */
using System;
using ToolboxCommon;

namespace EncryptFiles {
	public class EntryPoint : EntryPointBase<EntryPoint, App> {
		[STAThread]
		public static void Main(string[] args) {
			EntryPointBase<EntryPoint, App>.Start(ToolsGuids.EncryptFiles, Properties.Strings.toolName, args);
		}
	}
}
