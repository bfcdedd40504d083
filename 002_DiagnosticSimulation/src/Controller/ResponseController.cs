using System;
using System.Collections.Generic;
using System.Linq;

using Diagnostic.Common.Data;
using Diagnostic.Common.States;
using Diagnostic.Common.Util.Abstract;
using Diagnostic.Simulation.Constants;
using Diagnostic.Simulation.Controller.Abstract;

namespace Diagnostic.Simulation.Controller
{
	/// <summary>
	/// Builds the simulated meter's replies in the layout the program's receive state machines
	/// accept: a read reply carrying the field's simulated value, the write acknowledge, the NACK
	/// and the streaming message.
	/// </summary>
	public class ResponseController : ResponseControllerBase
	{
		/// <summary>
		/// A request is MAC ID, read/write flag, size, class ID, instance ID, attribute ID, payload
		/// and checksum; the payload follows the attribute ID.
		/// </summary>
		private const int SizeIndex = 2;
		private const int AttributeIdIndex = 5;

		public ResponseController(IResourceUtil resourceUtil) : base(resourceUtil)
		{
		}

		/// <summary>
		/// ACK, master address 0, read flag, size, class/instance/attribute, value and checksum.
		/// </summary>
		public byte[] GetReadResponse(DataField dataField)
		{
			var response = new List<byte> {(byte) Protocol.ACKNOWLEDGE};
			response.AddRange(clsStateMachines.Encode((byte) Protocol.WAIT_FOR_ACK_OR_NACK_OR_MAC_ID, (byte) Protocol.READ_FLAG, dataField.cIDList, GetPayload(dataField).ToList()));
			return response.ToArray();
		}

		/// <summary>
		/// A streaming message has no ACK: it starts with the meter's MAC ID, and its payload holds
		/// the values of the streamed fields one after the other.
		/// </summary>
		public byte[] GetStreamingMessage(byte macId, clsIDList cIDList, IEnumerable<DataField> dataFields)
		{
			var payload = new List<byte>();
			foreach (var dataField in dataFields)
				payload.AddRange(GetPayload(dataField));
			return clsStateMachines.Encode(macId, (byte) Protocol.READ_FLAG, cIDList, payload).ToArray();
		}

		/// <summary>
		/// Decodes the payload of a write request and keeps it as the field's simulation default, so
		/// that later reads return it. False when the value does not fit the field.
		/// </summary>
		public bool WriteValue(IList<byte> request, DataField dataField)
		{
			string value;
			try
			{
				value = GetPayloadValue(request, AttributeIdIndex, request[SizeIndex] - 3, dataField);
				if (!ValidateDataLength(value, dataField))
					return false;
			}
			catch (Exception error) when (error is FormatException || error is OverflowException || error is ArgumentException)
			{
				// Too few bytes for the type, or a value the type cannot hold.
				return false;
			}

			dataField.simDefault = value;
			return true;
		}

		public byte[] GetWriteAcknowledge()
		{
			return new[] {(byte) Protocol.ACKNOWLEDGE, (byte) Protocol.ACKNOWLEDGE};
		}

		public byte[] GetNotAcknowledge()
		{
			return new[] {(byte) Protocol.ACKNOWLEDGE, (byte) Protocol.NOT_ACKNOWLEDGE};
		}
	}
}
