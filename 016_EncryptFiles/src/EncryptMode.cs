/*
 * The main panel's current job, which MainWindow.loadFiles checks when files arrive.
 */
namespace EncryptFiles {
	public enum EncryptMode {
		None,
		Encrypt,
		Decrypt
	}
}
