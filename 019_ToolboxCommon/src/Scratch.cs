// TEMPORARY: throwaway declarations so the compiler gets past declaration errors while the real
// classes are written. Each owner deletes its own lines when the real type exists. This file is deleted before landing.

// [H4 communication]

// [H1 utils]

// [H2 resources]

// [H3 license]
namespace ToolboxCommon.License { public class License {} }
namespace ToolboxCommon.LicenseViews { public class GoogleAuthPanel : System.Windows.Controls.UserControl {} }

// [H5 ui and small types]

