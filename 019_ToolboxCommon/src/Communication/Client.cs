using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace ToolboxCommon.Communication {
    /// <summary>
    /// The tool's side of the agent channel: one connection per packet, on the pipe Server
    /// listens on. OnExitFromTool is raised on the UI thread when the agent asks all tools to exit.
    /// </summary>
    public class Client {
        public delegate void ExitFromToolDelegate(Client sender);

        /// <summary>
        /// The first handler starts the wait for the agent's exit and licence-expired events.
        /// </summary>
        public event ExitFromToolDelegate OnExitFromTool {
            add {
                if (_onExitFromTool == null) {
                    registerExitEvent(Server.ExitFromToolEventName);
                    registerExitEvent(Server.LicenseExpiredEventName);
                }
                _onExitFromTool += value;
            }
            remove { _onExitFromTool -= value; }
        }
        private ExitFromToolDelegate _onExitFromTool;

        private const int ConnectTimeoutMs = 1000;
        private readonly ToolIdentity _identity;
        private readonly string _channelName;

        public Client(ToolIdentity identity) {
            _identity = identity;
            _channelName = CommonDefines.DefaultCommChannel.addSidToName();
        }

        /// <summary>
        /// Sends the packet as this tool and returns the agent's answer, or null when there is no
        /// answer or the agent cannot be reached.
        /// </summary>
        public PacketBase sendCommand(PacketBase packet) {
            packet.ToolId = _identity;
            if (_agentAway)
                return null;
            try {
                using (var pipe = new NamedPipeClientStream(".", _channelName, PipeDirection.InOut)) {
                    pipe.Connect(ConnectTimeoutMs);
                    using (var ms = new MemoryStream()) {
                        packet.write(ms);
                        pipe.Write(ms.GetBuffer(), 0, (int)ms.Length);
                    }
                    pipe.Flush();
                    return PacketBase.readPacket(pipe);
                }
            }
            catch (Exception e) {
                Logging.PTLog("Failed to send {0} to agent: {1}", packet.Command, e.Message);
                if (e is TimeoutException)
                    waitForAgent();
                return null;
            }
        }

        public void SetToolState(ToolStates state, bool forced = false) {
            sendCommand(new ChangeStatePacket(state, forced));
        }

        /// <summary>
        /// The events are manual-reset so one Set reaches every tool; the first tool to wake
        /// resets it, so tools started later do not see a stale signal.
        /// </summary>
        private void registerExitEvent(string name) {
            try {
                var evn = new EventWaitHandle(false, EventResetMode.ManualReset, name);
                ThreadPool.RegisterWaitForSingleObject(evn, (state, timedOut) => {
                    evn.Reset();
                    Utils.execInDispatcher(() => _onExitFromTool?.Invoke(this));
                }, null, Timeout.Infinite, true);
            }
            catch (Exception e) {
                Logging.PTLog("Failed to wait for {0}: {1}", name, e.Message);
            }
        }

        /// <summary>
        /// Set while the agent's pipe is not there: nothing is sent, so that a tool's frequent
        /// packets (a speed or progress image each second, on the UI thread) do not each wait out
        /// the connect timeout.
        /// </summary>
        private volatile bool _agentAway;

        /// <summary>
        /// The agent's Server raises the agent-alive event once its pipe listens (if a tool made
        /// the event); sending starts again then. Reset as the exit events are.
        /// </summary>
        private void waitForAgent() {
            try {
                var evn = new EventWaitHandle(false, EventResetMode.ManualReset, Server.AgentAliveEventName);
                _agentAway = true;
                ThreadPool.RegisterWaitForSingleObject(evn, (state, timedOut) => {
                    evn.Reset();
                    _agentAway = false;
                }, null, Timeout.Infinite, true);
            }
            catch (Exception e) {
                Logging.PTLog("Failed to wait for {0}: {1}", Server.AgentAliveEventName, e.Message);
            }
        }
    }
}
