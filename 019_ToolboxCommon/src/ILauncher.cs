/*
 * Contract for running a tool in a WPF Application, given its id, name and arguments.
 */
using System.Windows;

namespace ToolboxCommon {
    public interface ILauncher {
        void run(Application app, string toolId, string toolName, string[] args);
        void initializeApp(Application app);
    }
}
