/*
 * Two callbacks, each taking the command-line argument array, one for each instance case.
 */
namespace ToolboxCommon {
    public interface ISingleInstanceApp {
        void OnFirstInstance(string[] args);
        void OnSecondInstance(string[] args);
    }
}
