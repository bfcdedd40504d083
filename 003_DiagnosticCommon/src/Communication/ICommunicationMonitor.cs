/*
 * Declares a monitor contract with only Start and Stop operations.
 */
namespace Diagnostic.Common.Communication
{
    public interface ICommunicationMonitor
    {
        void Start();
        void Stop();
    }
}
