/*
 * Lets at most two processes of one application take part. A named semaphore with two slots turns
 * a third process away at once, a named mutex serializes creating or connecting to a named pipe,
 * and the pipe decides the role. The process that creates the pipe server is the first instance:
 * it classifies its launch from its arguments, runs OnFirstInstance and accepts connections
 * meanwhile. A later process connects as a client, writes a command byte and its arguments through
 * StreamExtension, and returns. Arguments received by the first instance go to OnSecondInstance on
 * the dispatcher.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace ToolboxCommon {
    /// <summary>
    /// Enforces single instance for an application.
    /// </summary>
    public class SingleInstance {
        public SingleInstance(ISingleInstanceApp appClass, string uniqueAppIdentifier = null) {
            _instanceApp = appClass;

            // Without an explicit identifier, the MD5 of the entry assembly's path is used as
            // hyphenated hex, so copies run from different paths do not see each other.
            if (string.IsNullOrEmpty(uniqueAppIdentifier)) {
                if (Assembly.GetEntryAssembly().Location is string assemblyLocation) {
                    uniqueAppIdentifier = BitConverter.ToString((System.Security.Cryptography.CryptoConfig.CreateFromName("MD5") as System.Security.Cryptography.HashAlgorithm).ComputeHash(System.Text.Encoding.UTF8.GetBytes(assemblyLocation)));
                }
            }

            uniqueAppIdentifier = Utils.addSidToName(uniqueAppIdentifier);
            _pipeOwnershipMutex = new Mutex(false, $"SingleInstance-Mutex-{uniqueAppIdentifier}");
            // Initial and maximum count are both MaxInstancesCount, so two processes can hold a
            // slot at the same time.
            _twoInstancesSemaphore = new Semaphore(MaxInstancesCount, MaxInstancesCount, $"SingleInstance-Semaphore-{uniqueAppIdentifier}");
            _instancePipeName = $"SingleInstance-PipeName-{uniqueAppIdentifier}";
        }

        public void Run(string[] args) {
            // The wait does not block. A slot is held for all of Run, so while two processes are
            // inside Run a third returns immediately.
            if (!_twoInstancesSemaphore.safeLock(nonBlocking: true)) {
                Logging.PTLog("Third instance detected. Exit without any actions");
                return;
            }

            Exception unhandled = null;
            try {
                // Exactly one of the two casts below matches, depending on whether this process
                // created the pipe or connected to it.
                PipeStream instancePipe = grabInstancePipe();
                (instancePipe as NamedPipeServerStream).ifNotNull(pipeServer => { mainInstance(pipeServer, args); });
                (instancePipe as NamedPipeClientStream).ifNotNull(pipeClient => { sendSecondInstanceCommand(pipeClient, args); });

            }
            catch (Exception e) {
                unhandled = e;
            }
            finally {
                // The slot is freed before the exception is handed on, so the handler's outcome
                // cannot keep it taken.
                _twoInstancesSemaphore.safeRelease();
            }
            if (unhandled != null) {
                ToolboxApplication.performActionOnUnhandledException(unhandled);
            }
        }

        private PipeStream grabInstancePipe() {
            try {
                // Held across create-or-connect and also around the first instance's pipe close,
                // so a starting process cannot find the pipe and then see it closed before
                // choosing its role.
                _pipeOwnershipMutex.safeLock();
                try {
                    // Try to create the named pipe identified by the uniqueAppIdentifier.
                    var pipeServer = new NamedPipeServerStream(_instancePipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    // The wait starts before returning, so second instances can connect while
                    // OnFirstInstance runs.
                    pipeServer.BeginWaitForConnection(waitConnectionLoop, pipeServer);
                    return pipeServer;
                }
                catch (System.IO.IOException) {
                    // Pipe already exists - connect to it as a client
                }
                var pipeClient = new NamedPipeClientStream(".", _instancePipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                // Waits up to 5000 ms; a timeout is logged below and rethrown to Run.
                pipeClient.Connect(5000);
                return pipeClient;

            }
            catch (Exception e) {
                Logging.PTLog("Failed to grab pipe for instance: {0}", e);
                throw;
            }
            finally {
                _pipeOwnershipMutex.safeRelease();
            }
        }

        /// <summary>
        /// The first matching argument in the order below sets the launch type, and ByExplorer is
        /// the default. ByPin is checked only when no launch argument matches.
        /// </summary>
        private void mainInstance(NamedPipeServerStream serverPipe, string[] args) {
            if (_instanceApp is ToolboxApplication tbApp) {
                tbApp._launchType = ToolboxApplication.LaunchType.ByExplorer;
                if (args.Contains(Defines.LaunchFromAgentPrm))
                    tbApp._launchType = ToolboxApplication.LaunchType.ByAgent;
                else if (args.Contains(Defines.LaunchFromHotkeyPrm))
                    tbApp._launchType = ToolboxApplication.LaunchType.ByHotkey;
                else if (args.Contains(Defines.LaunchFromShellExtPrm))
                    tbApp._launchType = ToolboxApplication.LaunchType.ByShellExtension;
                else if (args.Contains(Defines.LaunchFromContextMenu))
                    tbApp._launchType = ToolboxApplication.LaunchType.ByContextMenu;
                else if (args.Contains(Defines.LaunchFromRecentPrm))
                    tbApp._launchType = ToolboxApplication.LaunchType.ByRecentList;
                else if(Win32Api.isRunFromTaskbarPin())
                    tbApp._launchType = ToolboxApplication.LaunchType.ByPin;
                tbApp.isRestoreRestart = args.Contains(Defines.LaunchToRestorePrm);
            }
            // Once OnFirstInstance returns, the pipe is closed under the mutex. The pending wait
            // then ends with ObjectDisposedException, which waitConnectionLoop ignores.
            _instanceApp.OnFirstInstance(args);
            try {
                _pipeOwnershipMutex.safeLock();
                serverPipe.safeClose();
            }
            catch (Exception e) {
                Logging.PTLog("Failed to release first instance owned pipe: {0}", e);
            }
            finally {
                _pipeOwnershipMutex.safeRelease();
            }
        }

        /// <summary>
        /// Serves one client per cycle: it accepts the connection, reads one command byte, reads
        /// the arguments only for CommandSecondInstanceTryStart, disconnects and re-arms the wait
        /// before dispatching.
        /// </summary>
        private void waitConnectionLoop(IAsyncResult ar) {
            try {
                var serverPipe = ar.AsyncState as NamedPipeServerStream;
                serverPipe.EndWaitForConnection(ar);

                string[] args = null;
                try {
                    // ReadByte returns -1 at end of stream, which casts to no known command, so
                    // args stay null and nothing is dispatched.
                    var cmd = (ManageCommands)serverPipe.ReadByte();

                    if (cmd == ManageCommands.CommandSecondInstanceTryStart)
                        args = serverPipe.readStringArray();
                }
                catch (ObjectDisposedException) {
                    // Rethrown so the outer handler treats disposal as the tool closing.
                    throw;
                }
                catch (Exception e) {
                    Logging.PTLog("Failed to read command from second instance: {0}", e);
                }

                try {
                    serverPipe.Disconnect();
                    // Re-armed before dispatching so the next client is served even if processing
                    // is slow.
                    serverPipe.BeginWaitForConnection(waitConnectionLoop, serverPipe);
                }
                catch (Exception e) {
                    Logging.PTLog("Failed to start wait for connection with second instance: {0}", e);
                }

                // readStringArray returns an empty array on a failed read, so a broken message
                // still calls OnSecondInstance, with no arguments.
                if (args != null)
                    Utils.execInDispatcher(() => processSecondInstanceCommand(args));
            }
            catch (ObjectDisposedException) {
                // tool is closing, ignore
            }
            catch (Exception e) {
                Logging.PTLog("Failed to read command from second instance: {0}", e);
            }
        }

        private void processSecondInstanceCommand(string[] args) {
            if (_instanceApp is ToolboxApplication appA)
                appA.isRestoreRestart = args.Contains(Defines.LaunchToRestorePrm);
            _instanceApp.OnSecondInstance(args);
        }

        /// <summary>
        /// Write errors are swallowed, and the pipe is closed either way.
        /// </summary>
        private void sendSecondInstanceCommand(NamedPipeClientStream pipeClient, string[] args) {
            try {
                pipeClient.WriteByte((byte)ManageCommands.CommandSecondInstanceTryStart);
                pipeClient.writeStringArray(args);
                pipeClient.Flush();
            }
            catch (Exception) {
            }
            finally {
                pipeClient?.safeClose();
            }
        }

        private enum PipeGrabResult {
            PipeOwner,
            PipeUser,
            Failure
        }

        private enum ManageCommands {
            /// <summary>
            /// Only this command is written or checked in this class.
            /// </summary>
            CommandSecondInstanceTryStart = 11,
            CommandFirstInstanceWillExit = 12,
            CommandFirstInstanceWillNotExit = 13
        }

        private const int MaxInstancesCount = 2;

        private ISingleInstanceApp _instanceApp;
        private Mutex _pipeOwnershipMutex;
        private Semaphore _twoInstancesSemaphore;
        private string _instancePipeName;
    }
}
