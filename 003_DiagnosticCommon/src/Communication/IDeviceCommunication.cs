/*
 * Declares the contract for talking to a device over a serial port: opening and querying the port,
 * reading default identity data, factory-password login state, and reading or writing single
 * attributes. Operations return a bool and hand back details through out parameters. The Max
 * properties are settable attempt counts, and the mbDefault, meDefault and msDefault members are
 * read-only identity values.
 */
using Diagnostic.Common.Communication.Port;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Events.Args;
using System;
using System.Collections.Generic;

namespace Diagnostic.Common.Communication
{
    public interface IDeviceCommunication
    {
        /// <summary>
        /// A settable delegate property rather than an event, so assigning it replaces any handler
        /// already set.
        /// </summary>
        EventHandler<DeviceTypeDetectedArgs> DeviceDetected { get; set; }
        int MaxCorruptedCommsOverloopAttempts { get; set; }
        int MaxCommsAttempts { get; set; }
        int MaxCorruptedAttempts { get; set; }
        int MaxDefaultDataCommsAttempts { get; set; }
        int MaxDuplicateCorruptedReplies { get; set; }
        int MaxNoCommsAttempts { get; set; }
        bool IsConnected { get; }
        byte mbDefaultMacID { get; }
        VendorID meDefaultVendorID { get; }
        string msDefaultFirmwareVersion { get; }
        string msDefaultSerialNumber { get; }
        string msDefaultModelNumber { get; }
        string msDefaultCommunicationsInfo { get; }
        bool ShowCommsReset { get; set; }

        /// <summary>
        /// The set serial port that is used for searching or open communications.
        /// </summary>
        ISerialPort SerialPort { get; }

        bool ReadFactoryPassword(out bool boolFactoryIsLoggedIn);
        bool SetFactoryPassword_LoggedInState(bool boolLoginNotLogout, out string stringError);

        // Port related functions!
        bool OpenPort(string stringCOMPort, int intBaudRate);
        bool IsCurrentCOMPortUSB();

        // Read/Write Attribute functions!
        bool ReadDefaultData();
        void Disconnect(bool isDestructor = false);

        /// <summary>
        /// This overload takes a DataField with an optional access-level check; the other names the
        /// attribute by string and clsIDList and supplies the expected byte count and data type.
        /// </summary>
        bool ReadWriteAttribute(bool boolVerifyAccessLevel,
            UserInterfaceAccessLevel eAccessLevel,
            DataField dataField, bool bReadNotWrite,
            List<byte> lbToWrite, out clsDataContainer cDataContainer, out ProtocolMsgType mtResult);

        bool ReadWriteAttribute(string sFieldName, clsIDList cIDList,
            bool bReadNotWrite,
            List<byte> lbToWrite, int intExpectedBytes,
            AttributeDataType eDataType,
            out clsDataContainer cDataContainer,
            out ProtocolMsgType mtReturn);
    }
}
