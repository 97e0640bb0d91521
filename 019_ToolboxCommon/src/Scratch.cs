// TEMPORARY: throwaway declarations so the compiler gets past declaration errors while the real
// classes are written. Each owner deletes its own lines when the real type exists. This file is deleted before landing.

// [H4 communication]
namespace ToolboxCommon.Communication { public class CreateOnAnswerAttribute : System.Attribute { public CreateOnAnswerAttribute(Commands c){} } }
namespace ToolboxCommon.Communication { public class PacketBase { public PacketBase(Commands c){} public virtual void read(System.IO.Stream s){} public virtual void write(System.IO.Stream s){} } }

// [H1 utils]
namespace UiWindow.UiClasses { public static class Utils{} }
namespace ToolboxCommon { public static class Win32Api { public struct RECT{} public struct POINT{} } }

// [H2 resources]
namespace ToolboxCommon.Updater.Resources { public static class Dummy{} }

// [H3 license]

// [H5 ui and small types]
namespace ToolboxCommon { public class ToolNameAttribute : System.Attribute { public ToolNameAttribute(string n){} public string Name; } }
namespace ToolboxCommon { public class KeepRegKeyRefenceAttribute : System.Attribute { public bool KeepRegRefence; } }
namespace ToolboxCommon { public class DoesNotStoringAttribute : System.Attribute { public bool NotStoring; } }
namespace ToolboxCommon { public enum PreferencesOutputFolders { A } }
namespace ToolboxCommon { public enum ApplicationType { Normal, About, Preference } }
namespace ToolboxCommon { public class OutlyingStringTypeConverter : System.ComponentModel.TypeConverter {protected virtual OutlyingString createObject(){return null;}} }
namespace ToolboxCommon { public class ToolMainWindow : System.Windows.Window {} }
namespace ToolboxCommon { public class TrayIconBase { public TrayIconBase(params object[] o){} protected virtual void processMenuClick(int i){} } }
namespace ToolboxCommon { public class PermissionsRequestor { } }
