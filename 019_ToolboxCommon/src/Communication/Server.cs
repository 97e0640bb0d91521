/*
 * Runs a named-pipe request and answer server on its own thread. run starts mainLoop, which keeps
 * one pipe instance waiting for a client, and each accepted connection is handled in the async
 * callback: it reads one packet, passes it to DataReceived, writes back any answer and closes that
 * instance. mainLoop waits on both the stop event and the pending connection, makes a new instance
 * each time a connection arrives and leaves when stop signals. The static methods signal named
 * events, if they exist, that other processes can wait on.
 */
using System;
using System.IO.Pipes;
using System.Threading;

namespace ToolboxCommon.Communication {
    public class Server {
        #region Internal data types
        /// <summary>
        /// A handler returns the answer packet, or null to send nothing.
        /// </summary>
        public delegate PacketBase DataReceivedDelegate(PacketBase data);
        public static String AgentAliveEventName = "ElratixToolboxAgentAliveEvent";
        public static String ExitFromToolEventName = "Global\\ElratixToolboxExitFromToolEvent";
        public static String LicenseExpiredEventName = "Global\\ElratixToolboxExitFromToolLicenseExpiredEvent";
        #endregion
        #region Private data
        private Thread _mainThread;
        /// <summary>
        /// As an AutoResetEvent, one stop call releases one wait, either in the creation retry or
        /// in WaitAny.
        /// </summary>
        private EventWaitHandle _stopEvent;

        private int _maxConcurentConnections;
        private string _channelName;
        /// <summary>
        /// Once set, mainLoop no longer signals the alive event, so it does so only when the first
        /// instance starts waiting.
        /// </summary>
        bool _agentAliveWasSent;
        #endregion

        #region Public events
        public event DataReceivedDelegate DataReceived;
        #endregion

        #region Constructors
        public Server() : this(CommonDefines.DefaultCommChannel, CommonDefines.DefaultCommConnectionsCount) { }

        public Server(int maxConcurentConnections) : this(CommonDefines.DefaultCommChannel, maxConcurentConnections) { }

        public Server(String channelName, int maxConcurentConnections) {
            _maxConcurentConnections = maxConcurentConnections;
            _stopEvent = new AutoResetEvent(false);
            _mainThread = new Thread(this.mainLoop);
            // The thread is created here but started only by run, and Thread.Start throws if
            // called again, so run can be called once per Server.
            _channelName = channelName.addSidToName();
        }
        #endregion

        public void RaiseAgentAwakeEvent()
        {
            try {
                var wh = EventWaitHandle.OpenExisting(AgentAliveEventName);
                wh.Set();
            }
            catch(WaitHandleCannotBeOpenedException) {
                // Ignore. No need to do anything special here
            }
            catch(UnauthorizedAccessException e) {
                Logging.PTLog("Unauthorized access: {0}", e.Message);
            }
            // The flag is set whether or not the event could be opened, so mainLoop does not retry
            // a missing event.
            this._agentAliveWasSent = true;
        }

        public static void RaiseAllToolsTimeToExitEvent()
        {
            try {
                var wh = EventWaitHandle.OpenExisting(ExitFromToolEventName);
                wh.Set();
            }
            catch(WaitHandleCannotBeOpenedException) {
                // Ignore. No need to do anything special here
            }
            catch(UnauthorizedAccessException e) {
                Logging.PTLog("Unauthorized access: {0}", e.Message);
            }
        }

        public static void RaiseAllToolsLicenseExpiredEvent() {
            try {
                var wh = EventWaitHandle.OpenExisting(LicenseExpiredEventName);
                wh.Set();
            }
            catch (WaitHandleCannotBeOpenedException) {
                // Ignore. No need to do anything special here
            }
            catch (UnauthorizedAccessException e) {
                Logging.PTLog("Unauthorized access: {0}", e.Message);
            }
        }

        #region Private
        private void mainLoop(object data) {
            try {
                // Index 0 is the stop event, so WaitAny returning 0 ends the loop; index 1 is
                // replaced with each new instance's connection handle.
                WaitHandle[] waitHandles = new WaitHandle[2] { _stopEvent, null };
                NamedPipeServerStream nps;
                do {
                    // A new instance is created per connection because waitCallback closes each
                    // instance after one request and answer. While every allowed instance is still
                    // serving a request, creation is tried again until one closes or the server stops.
                    while (true) {
                        try {
                            // At most _maxConcurentConnections instances of this name can exist at
                            // once, and creating one more throws IOException.
                            nps = new NamedPipeServerStream(_channelName, PipeDirection.InOut, _maxConcurentConnections, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                            break;
                        } catch (System.IO.IOException) {
                            if (_stopEvent.WaitOne(100))
                                return;
                        }
                    }
                    var ar = nps.BeginWaitForConnection(waitCallback, nps);
                    
                    if (!this._agentAliveWasSent) {
                        this.RaiseAgentAwakeEvent();
                    }
                    waitHandles[1] = ar.AsyncWaitHandle;
                } while (WaitHandle.WaitAny(waitHandles) != 0);                
                // Closes the instance still waiting for a client when stop arrives; its callback
                // ends quietly if EndWaitForConnection then throws ObjectDisposedException.
                nps.Close();
            } catch (Exception ex) {
                Logging.PTLog(string.Format("Wait error: {0}\n", ex));
            }
        }

        private void waitCallback(IAsyncResult ar) {
            var nps = (ar.AsyncState as NamedPipeServerStream);
 
            try {
                nps.EndWaitForConnection(ar);
                var data = PacketBase.readPacket(nps);
                if (data != null && DataReceived != null) {
                    // With several handlers attached, the answer is the one returned by the last
                    // handler.
                    var answer = DataReceived(data);
                    answer?.write(nps);
                }
            } catch(ObjectDisposedException) {
            } catch (Exception ex) {
                Logging.PTLog(string.Format("Read error: {0}\n", ex));
            }
            finally {
                // Each instance serves at most one request and answer, and closing it frees a slot
                // for the loop's next creation.
                try {
                    nps.Close();
                } catch {}
            }
        }
        #endregion
        #region Public
        /// <summary>
        /// Start server - creates separate thread with communication loop
        /// </summary>
        public void run() {
            _mainThread.Start();
        }

        /// <summary>
        /// Stop server - signals the communication loop to exit.
        /// </summary>
        public void stop() {
             _stopEvent.Set();
        }
        #endregion
    }
}
