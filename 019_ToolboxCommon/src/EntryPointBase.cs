/*
 * Runs a generic startup sequence for a tool. Start creates the launcher, returns early if Utils
 * reports the tool as forbidden, creates the app, lets the launcher initialize it, calls
 * InitializeComponent, runs it, and calls CEP.done once run returns. The base launcher runs the
 * app through SingleInstance keyed by the tool GUID and shuts the app down afterwards; subclasses
 * override the virtual steps.
 */
using System;
using System.Windows;

namespace ToolboxCommon
{
    public class EntryPointBase<Launcher, AppType> : ILauncher
        where Launcher : ILauncher, new()
        where AppType : Application, ISingleInstanceApp, IInitializable, new()
    {
        [STAThread]
        public static void Start(Guid toolGuid, string toolName, string[] args)
        {
            Launcher launcher = new Launcher();

            if(Utils.checkIsToolForbidden())
            {
                return;
            }

            AppType app = new AppType();

            launcher.initializeApp(app);
            app.InitializeComponent();
            // Format "B" gives the GUID in braces, for example
            // "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}", which becomes the SingleInstance key.
            launcher.run(app, toolGuid.ToString("B"), toolName, args);

            CEP.done();
        }

        public virtual bool needCheckIsToolAllowed(string[] args)
        {
            return true;
        }

        public virtual void run(Application app, string toolId, string toolName, string[] args)
        {
            SingleInstance si = new SingleInstance((ISingleInstanceApp)app, toolId);
            si.Run(args);
            // Shutdown runs only after si.Run returns.
            app.Shutdown();
        }

        public virtual void initializeApp(Application app)
        {
        }
    }
}
