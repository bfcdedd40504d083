/*
 * Data access to a connected device: holds the CSV attribute databases and a help database, loads
 * the basic database for a firmware version and takes the active connection through
 * SetCurrentConnection. Reads, and the bool WriteAttribute overloads, return success and report
 * the protocol outcome through an out ProtocolMsgType, while the remaining overload returns that
 * outcome directly. Pick-list helpers build captions in a chosen PickListLabelCaptionFormat, and
 * the DataReady handler is raised through RaiseDataReady.
 */
using System;
using System.Threading.Tasks;

using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Communication;

namespace Diagnostic.Common.Services.Abstract
{
    public interface IDataService
    {
        EventHandler DataReady { get; set; }

        clsCSVDatabase Database { get; }

        HelpDatabase HelpDatabase { get; }

        clsCSVDatabase BasicsDatabase { get; }

        bool IsConnected { get; }

        Action RedirectAction { get; set; }

        Task LoadBasicDatabase(string firmwareVersion);

        void SetCurrentConnection(IDeviceCommunication communication);

        bool ReadAttribute(string attribute, out clsDataContainer cDataContainer, out ProtocolMsgType mtResult);

        bool ReadAttribute(DataField cLocalDataField, out clsDataContainer cDataContainer, out ProtocolMsgType mtResult);

        bool WriteAttribute(DataField dataField, string value, bool writeOnly, out ProtocolMsgType mtLocal);

        bool WriteAttribute(DataField dataField, byte[] baValue, bool boolWriteOnly, out ProtocolMsgType mtLocal);

        void ReadFieldCharacterizationAttributes();

        ProtocolMsgType WriteAttribute(DataField dataField, string value, byte[] baVal, bool boolWriteOnly = false);

        bool SetCaptionForPickListAttribute(string sAttribute, Data.Abstract.IKeyValues target, string key, PickListLabelCaptionFormat eFormat);

        bool GetPickListFullDescriptionCaption_UseExistingStringValue(string sAttribute, string stringValue, out string stringPickListFullCaptionReturn, PickListLabelCaptionFormat eFormat);

        void RaiseDataReady();

        string stripEnumfromPickList(string fullString);
    }
}
