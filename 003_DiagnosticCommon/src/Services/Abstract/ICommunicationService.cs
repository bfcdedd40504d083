/*
 * Manages the device connection: Connect and Disconnect report success and take cancellation
 * tokens, and Connect can optionally target the boot loader. The ConnectUsb, ConnectSerial,
 * ConnectDetect, ConnectSelect and ConnectFirmware variants take untyped parameters, while the
 * active IDeviceCommunication is settable and IsBootLoaderActive and CommunicationInfo describe
 * its state.
 */
using System.Threading;
using System.Threading.Tasks;

using Diagnostic.Common.Communication;

namespace Diagnostic.Common.Services.Abstract
{
    public interface ICommunicationService
    {
        bool IsBootLoaderActive { get; }

        string CommunicationInfo { get; }

        IDeviceCommunication Communication { get; set; }

        Task<bool> Connect(CancellationToken token, bool isBootLoader = false);

        Task<bool> Disconnect(CancellationToken token);

        Task ConnectUsb(CancellationToken token, params object[] parameters);

        Task ConnectSerial(CancellationToken token, params object[] parameters);

        Task ConnectDetect(CancellationToken token, params object[] parameters);

        Task ConnectSelect(CancellationToken token, params object[] parameters);

        Task ConnectFirmware(CancellationToken token, params object[] parameters);
    }
}
