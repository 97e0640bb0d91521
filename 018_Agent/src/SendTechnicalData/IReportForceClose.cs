/*
 * Declares a one-method contract for objects that can be told to force-close.
 */
namespace Agent.SendTechnicalData
{
    public interface IReportForceClose
    {
        void forceClose();
    }
}
