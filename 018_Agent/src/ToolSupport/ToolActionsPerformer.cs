/*
 * Base for per-tool behaviours: start and stop only toggle IsWorking, and each event hook (panel
 * shown or hidden, sign-out, license expiry, tool launch, executed-tools change) is an empty
 * virtual for subclasses to override.
 */
using System.Collections.Generic;

namespace Agent.ToolSupport {
    class ToolActionsPerformer {
        /// <summary>
        /// IsWorking can only be changed through start and stop.
        /// </summary>
        internal bool IsWorking { get; private set; }

        internal virtual void stop() {
            IsWorking = false;
        }
        internal virtual void start() {
            IsWorking = true;
        }

        internal virtual void onPanelShow() {
        }

        internal virtual void onPanelHide() {
        }

        internal virtual void onSignOut() {
        }

        internal virtual void onLicenseExpired() {
        }

        internal virtual void onLaunchTool(ToolInfo toolInfo, LaunchType launchType, string[] prms) {
            
        }

        internal virtual void onExecutedToolsChanged(HashSet<string> executedTools) {
        }
    }
}
