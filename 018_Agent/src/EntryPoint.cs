/*
 * Runs the agent's startup: CEP.init and CEP.done bracket start, which reads the command-line
 * switches before any UI exists. Some switches make start wait for an earlier process, given by
 * the ID that follows the switch, to exit. The force-quit switch either signals a running instance
 * through a named event and returns, or logs a stop and sends it. With admin rights, the link
 * switches add or remove the startup link and return. Every other path builds the App and hands it
 * to SingleInstance.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using ToolboxCommon;

namespace Agent
{
    public class EntryPoint
    {
        [STAThread]
        public static void Main(string[] argsArr)
        {
            CEP.init();
            start(argsArr);
            CEP.done();
        }

        static void start(string[] argsArr)
        {
            var args = argsArr.ToList();
            // The process ID is expected as the next argument. The bound check stops a switch
            // given last from indexing past the end.
            int pos = args.ToList().IndexOf(App.noElevationArg);
            if (pos >= 0)
            {
                if (pos < args.Count - 1)
                {
                    int parentProcessId;
                    if (int.TryParse(args[pos + 1], out parentProcessId))
                    {
                        try
                        {
                            var p = Process.GetProcessById(parentProcessId);
                            // GetProcessById throws when no process has that ID (for example, one
                            // that has already exited), and the empty catch lets start continue.
                            p?.WaitForExit();
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // FirstOrDefault returns null when no argument matches, so the branch runs only when
            // the force-quit switch is present.
            if (args.FirstOrDefault(x => x == Defines.AgentForceQuitParam ) != null )
            {
                EventWaitHandle waitExitHandle = null;
                try
                {
                    waitExitHandle = EventWaitHandle.OpenExisting(App._exitFromAgentEventName);
                    // Setting the event is how a running instance is told to exit. If no instance
                    // created the event, OpenExisting throws WaitHandleCannotBeOpenedException and
                    // the handle stays null.
                    waitExitHandle.Set();
                }
                catch ( WaitHandleCannotBeOpenedException )
                {
                    // not opened
                }
                catch ( Exception ex )
                {
                    waitExitHandle = null;
                    Logging.PTLog( "Open event error: {0}", ex.Message );
                }
                if ( waitExitHandle != null )
                {
                    var cp = System.Diagnostics.Process.GetCurrentProcess();
                    var path = cp.MainModule.FileName;
                    // Finds the other instance by matching both the process name and the full
                    // executable path, excluding this process's own ID.
                    var p = Process.GetProcessesByName(cp.ProcessName).FirstOrDefault( x => x.Id != cp.Id && x.MainModule.FileName == path );
                    // Waits at most 5000 ms, so a hung instance cannot block the force-quit launch
                    // forever.
                    p?.WaitForExit( 5000 );
                    return;
                }
                // Reached only when the event could not be opened. This launch then only records
                // and sends the stop itself.
                CEP.log(CEP.ACTION_STOP, new CEPDictionary { { "Reason", "force-quit" } } );
                CEPGrab.sendCEP(true);
                return;
            }
            else
            {
                // If both switches are present, execAfterResumeParam wins, because the second
                // lookup runs only when the first finds nothing.
                pos = args.IndexOf(App.execAfterResumeParam);
                if (pos < 0)
                    pos = args.IndexOf(App.restartOnMemoryErrorParam);
                if (pos >= 0)
                {
                    if (pos < args.Count - 1)
                    {
                        int parentProcessId;
                        if (int.TryParse(args[pos + 1], out parentProcessId))
                        {
                            try
                            {
                                var p = Process.GetProcessById(parentProcessId);
                                p?.WaitForExit();
                            }
                            catch (Exception ex)
                            {
                                Logging.PTLog("Wait for prev process exit failed: {0}", ex);
                            }
                        }
                    }
                }
            }
            bool isAdminMode = ToolboxCommon.Utils.isCurrentUserAdmin();

            if (isAdminMode)
            {
                // The startup-link switches are honoured only when the user is an admin. Otherwise
                // execution falls through to a normal launch.
                if (args.Contains(App.createLinkArg))
                {
                    AgentPreferences.createStartupLink();
                    return;
                }
                else if (args.Contains(App.removeLinkArg))
                {
                    AgentPreferences.removeStartupLink();
                    return;
                }
            }

            var ap = new App();
            try
            {
                ap.InitializeComponent();
            }
            catch ( Exception ex )
            {
                // An InitializeComponent failure is logged, not rethrown, so the App is still run.
                Logging.PTLog(string.Format("{0}", ex));
            }
            const string agentGuid = "{2A66CC90-4266-4991-855A-BE2F369007AC}";
            var instManager = new SingleInstance(ap, agentGuid);
            // Receives the original array, not the list copy.
            instManager.Run(argsArr);
        }
    }
}
