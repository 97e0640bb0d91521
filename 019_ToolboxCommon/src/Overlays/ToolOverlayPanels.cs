/*
 * Overlay panel identifiers; the only member, TrialExpiredOverlay, has value 0.
 */
namespace ToolboxCommon.Overlays {
    public enum ToolOverlayPanels {
        TrialExpiredOverlay
    }
}
