/*
 * Runs the application through StateSingleInstance with the tool id and name, then shuts it down
 * once Run returns.
 */
using System.Windows;

namespace ToolboxCommon
{
    public class EntryPointStateBase <Launcher, AppType> : EntryPointBase<Launcher, AppType>
        where Launcher : ToolboxCommon.ILauncher, new()
        where AppType : Application, ISingleInstanceApp, IInitializable, new()
    {
        public override void run(Application app, string toolId, string toolName, string[] args)
        {
            StateSingleInstance instance = new StateSingleInstance((ISingleInstanceApp)app, toolId, toolName);
            instance.Run(args);

            app.Shutdown();
        }
    }

}
