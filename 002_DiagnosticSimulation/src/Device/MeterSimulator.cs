using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Logging;
using Diagnostic.Common.States;
using Diagnostic.Simulation.Constants;
using Diagnostic.Simulation.Controller;
using Diagnostic.Simulation.Device.Abstract;

using Stateless;

namespace Diagnostic.Simulation.Device
{
	/// <summary>
	/// The simulated meter. It takes the request frames the program writes, answers them from the
	/// loaded attribute database (its RAM: a write is kept as the field's simulation default) and,
	/// once streaming is started, sends streaming messages until it is stopped or its duration ends.
	/// Replies wait in Buffer until the port reads them.
	/// </summary>
	public class MeterSimulator : ISimulator<DeviceCommands, IEnumerable<byte>>
	{
		private const int MacIdIndex = 0;
		private const int FlagIndex = 1;
		private const int SizeIndex = 2;
		private const int ClassIdIndex = 3;
		private const int InstanceIdIndex = 4;
		private const int AttributeIdIndex = 5;
		private const int PayloadIndex = 6;

		/// <summary>
		/// The streaming set-up attributes the program writes before it writes startstreaming; a
		/// startstreaming value of 0 stops streaming.
		/// </summary>
		private const string StartStreamingAttribute = "startstreaming";
		private const string StreamingFrequencyAttribute = "streamingfrequency";
		private const string StreamingDurationAttribute = "streamingduration";
		private const string StreamingVariableCountAttribute = "streamingvariablecount";
		private const string StreamingVariableAttribute = "streamingvariable";
		/// <summary>
		/// The identity attributes the program reads when it connects.
		/// </summary>
		private const string VendorIdAttribute = "vendorid";
		private const string DeviceTypeAttribute = "devicetype";

		private readonly Func<clsCSVDatabase> database;
		private readonly ResponseController responseController;
		private readonly StateMachine<States, DeviceCommands> stateMachine;
		private readonly StateMachine<States, DeviceCommands>.TriggerWithParameters<IList<byte>> processData;
		private readonly StateMachine<States, DeviceCommands>.TriggerWithParameters<IList<byte>, DataField> writeMac;
		private readonly StateMachine<States, DeviceCommands>.TriggerWithParameters<IList<byte>, DataField> writeVendor;
		private readonly StateMachine<States, DeviceCommands>.TriggerWithParameters<IList<byte>, DataField> writeDeviceType;
		private readonly StateMachine<States, DeviceCommands>.TriggerWithParameters<IList<byte>, DataField> writeSimulationValues;

		/// <summary>
		/// Bytes written by the program that do not yet make a whole request.
		/// </summary>
		private readonly List<byte> request = new List<byte>();
		/// <summary>
		/// The raw payloads of the streaming set-up writes, by lowercase attribute name.
		/// </summary>
		private readonly Dictionary<string, byte[]> streamingSetup = new Dictionary<string, byte[]>();
		private readonly object sync = new object();
		private Exception fault;
		private Timer streamingTimer;

		public MeterSimulator(Func<clsCSVDatabase> database, ResponseController responseController)
		{
			this.database = database;
			this.responseController = responseController;
			Buffer = new List<byte>();

			stateMachine = new StateMachine<States, DeviceCommands>(States.STAND_BY);
			processData = stateMachine.SetTriggerParameters<IList<byte>>(DeviceCommands.PROCESS_DATA);
			writeMac = stateMachine.SetTriggerParameters<IList<byte>, DataField>(DeviceCommands.WRITE_MAC);
			writeVendor = stateMachine.SetTriggerParameters<IList<byte>, DataField>(DeviceCommands.WRITE_VENDOR);
			writeDeviceType = stateMachine.SetTriggerParameters<IList<byte>, DataField>(DeviceCommands.WRITE_DEVICE_TYPE);
			writeSimulationValues = stateMachine.SetTriggerParameters<IList<byte>, DataField>(DeviceCommands.WRITE_SIMULATION_VALUES);
			stateMachine.OnTransitioned(transition => PreviousState = transition.Source);

			stateMachine.Configure(States.STAND_BY)
			            .Permit(DeviceCommands.CONNECT, States.CONNECTED)
			            .Ignore(DeviceCommands.DISCONNECT);
			stateMachine.Configure(States.DISCONNECTED)
			            .OnEntry(OnDisconnected)
			            .Permit(DeviceCommands.CONNECT, States.CONNECTED)
			            .Ignore(DeviceCommands.DISCONNECT);
			stateMachine.Configure(States.CONNECTED)
			            .OnEntry(() => request.Clear())
			            .Permit(DeviceCommands.PROCESS_DATA, States.PROCESSING_DATA)
			            .Permit(DeviceCommands.DISCONNECT, States.DISCONNECTED);
			stateMachine.Configure(States.WAITING_FOR_NEXT_ACTION)
			            .Permit(DeviceCommands.PROCESS_DATA, States.PROCESSING_DATA)
			            .Permit(DeviceCommands.DISCONNECT, States.DISCONNECTED);
			stateMachine.Configure(States.PROCESSING_DATA)
			            .OnEntryFrom(processData, OnProcessData)
			            .Permit(DeviceCommands.IDLE, States.WAITING_FOR_NEXT_ACTION)
			            .Permit(DeviceCommands.WRITE_MAC, States.WRITING_MAC)
			            .Permit(DeviceCommands.WRITE_VENDOR, States.WRITING_VENDOR)
			            .Permit(DeviceCommands.WRITE_DEVICE_TYPE, States.WRITING_DEVICE_TYPE)
			            .Permit(DeviceCommands.WRITE_SIMULATION_VALUES, States.WRITING_SIMULATION_VALUES)
			            .PermitIf(DeviceCommands.ERROR, States.ERROR, () => fault == null)
			            .PermitIf(DeviceCommands.ERROR, States.FATAL_ERROR, () => fault != null);
			ConfigureWriting(States.WRITING_MAC, writeMac);
			ConfigureWriting(States.WRITING_VENDOR, writeVendor);
			ConfigureWriting(States.WRITING_DEVICE_TYPE, writeDeviceType);
			ConfigureWriting(States.WRITING_SIMULATION_VALUES, writeSimulationValues);
			// Both error states answer NACK and take the next request; FATAL_ERROR is reached when
			// the simulator itself failed to build the answer.
			stateMachine.Configure(States.ERROR)
			            .OnEntry(() => Send(responseController.GetNotAcknowledge()))
			            .Permit(DeviceCommands.PROCESS_DATA, States.PROCESSING_DATA)
			            .Permit(DeviceCommands.DISCONNECT, States.DISCONNECTED);
			stateMachine.Configure(States.FATAL_ERROR)
			            .OnEntry(OnFatalError)
			            .Permit(DeviceCommands.PROCESS_DATA, States.PROCESSING_DATA)
			            .Permit(DeviceCommands.DISCONNECT, States.DISCONNECTED);
		}

		public States State => stateMachine.State;

		public States PreviousState { get; private set; }

		/// <summary>
		/// The bytes produced for the program and not read yet. Lock it while using it: streaming
		/// messages are added from a timer thread.
		/// </summary>
		public IList<byte> Buffer { get; }

		/// <summary>
		/// CONNECT and DISCONNECT open and close the meter's link; a command the current state does
		/// not permit throws InvalidOperationException.
		/// </summary>
		public void Execute(DeviceCommands input)
		{
			lock (sync)
			{
				stateMachine.Fire(input);
			}
		}

		/// <summary>
		/// Takes bytes written by the program and answers every whole request among them. A request
		/// is size + 4 bytes long: MAC ID, flag, size, then size bytes, then the checksum.
		/// </summary>
		public void Process(IEnumerable<byte> data)
		{
			lock (sync)
			{
				request.AddRange(data);
				while (request.Count > SizeIndex && request.Count >= request[SizeIndex] + 4)
				{
					var frame = request.GetRange(0, request[SizeIndex] + 4);
					request.RemoveRange(0, frame.Count);
					stateMachine.Fire(processData, frame);
				}
			}
		}

		private void ConfigureWriting(States state, StateMachine<States, DeviceCommands>.TriggerWithParameters<IList<byte>, DataField> trigger)
		{
			stateMachine.Configure(state)
			            .OnEntryFrom(trigger, OnWrite)
			            .Permit(DeviceCommands.IDLE, States.WAITING_FOR_NEXT_ACTION)
			            .PermitIf(DeviceCommands.ERROR, States.ERROR, () => fault == null)
			            .PermitIf(DeviceCommands.ERROR, States.FATAL_ERROR, () => fault != null);
		}

		/// <summary>
		/// A request with a bad checksum, a size below 3, an unknown flag or a class/instance/
		/// attribute missing from the database is answered with NACK.
		/// </summary>
		private void OnProcessData(IList<byte> frame)
		{
			fault = null;
			DataField dataField = null;
			var checksum = clsStateMachines.CalculateChecksum(frame.Skip(FlagIndex).Take(frame.Count - 2).ToArray());
			var valid = checksum == frame[frame.Count - 1]
			            && frame[SizeIndex] >= 3
			            && (frame[FlagIndex] == (byte) Protocol.READ_FLAG || frame[FlagIndex] == (byte) Protocol.WRITE_FLAG)
			            && database()?.GetDatafieldByCIA(new clsIDList(frame[ClassIdIndex], frame[InstanceIdIndex], frame[AttributeIdIndex]), out dataField) == true;
			if (!valid)
			{
				stateMachine.Fire(DeviceCommands.ERROR);
				return;
			}

			if (frame[FlagIndex] == (byte) Protocol.READ_FLAG)
			{
				try
				{
					Send(responseController.GetReadResponse(dataField));
				}
				catch (Exception error)
				{
					// The field's simulation columns do not give a value of its type.
					fault = error;
					stateMachine.Fire(DeviceCommands.ERROR);
					return;
				}
				stateMachine.Fire(DeviceCommands.IDLE);
				return;
			}

			stateMachine.Fire(GetWriteTrigger(dataField), frame, dataField);
		}

		private StateMachine<States, DeviceCommands>.TriggerWithParameters<IList<byte>, DataField> GetWriteTrigger(DataField dataField)
		{
			if (dataField.cIDList.Equals(clsAttributeIDs.MacIDIDs))
				return writeMac;
			if (dataField.strNameLowercase == VendorIdAttribute)
				return writeVendor;
			if (dataField.strNameLowercase == DeviceTypeAttribute)
				return writeDeviceType;
			return writeSimulationValues;
		}

		private void OnWrite(IList<byte> frame, DataField dataField)
		{
			bool written;
			try
			{
				written = responseController.WriteValue(frame, dataField);
			}
			catch (Exception error)
			{
				fault = error;
				written = false;
			}
			if (!written)
			{
				stateMachine.Fire(DeviceCommands.ERROR);
				return;
			}

			Send(responseController.GetWriteAcknowledge());

			var name = dataField.strNameLowercase;
			var payload = frame.Skip(PayloadIndex).Take(frame[SizeIndex] - 3).ToArray();
			if (name == StartStreamingAttribute)
			{
				if (payload.Any(x => x != 0))
					StartStreaming(frame[MacIdIndex], dataField.cIDList);
				else
					StopStreaming();
			}
			else if (name.StartsWith(StreamingVariableAttribute) || name == StreamingFrequencyAttribute || name == StreamingDurationAttribute)
			{
				streamingSetup[name] = payload;
			}

			stateMachine.Fire(DeviceCommands.IDLE);
		}

		private void OnFatalError()
		{
			LogFile.LogError("MeterSimulator", "Simulation could not answer the request", fault);
			Send(responseController.GetNotAcknowledge());
		}

		private void OnDisconnected()
		{
			StopStreaming();
			request.Clear();
			lock (Buffer)
			{
				Buffer.Clear();
			}
		}

		private void Send(IEnumerable<byte> bytes)
		{
			lock (Buffer)
			{
				foreach (var item in bytes)
					Buffer.Add(item);
			}
		}

		/// <summary>
		/// Sends frequency x duration messages, spread over the duration, each holding the values of
		/// the fields set in StreamingVariable1 .. StreamingVariableN (N = streamingvariablecount).
		/// The messages carry the MAC ID and class/instance/attribute the start request was sent to.
		/// </summary>
		private void StartStreaming(byte macId, clsIDList cIDList)
		{
			StopStreaming();

			var frequency = GetStreamingSetup(StreamingFrequencyAttribute);
			var total = frequency * GetStreamingSetup(StreamingDurationAttribute);
			var dataFields = new List<DataField>();
			for (var index = 1; index <= GetStreamingSetup(StreamingVariableCountAttribute); index++)
			{
				byte[] ids;
				DataField dataField;
				if (streamingSetup.TryGetValue(StreamingVariableAttribute + index, out ids) && ids.Length >= 3
				    && database().GetDatafieldByCIA(new clsIDList(ids[0], ids[1], ids[2]), out dataField))
					dataFields.Add(dataField);
			}

			if (total == 0 || dataFields.Count == 0)
				return;

			var started = DateTime.Now;
			var sent = 0L;
			Timer timer = null;
			timer = new Timer(state =>
			{
				lock (sync)
				{
					if (streamingTimer != timer)
						return;
					try
					{
						var due = Math.Min(total, (long) ((DateTime.Now - started).TotalSeconds * frequency));
						for (; sent < due; sent++)
							Send(responseController.GetStreamingMessage(macId, cIDList, dataFields));
					}
					catch (Exception error)
					{
						LogFile.LogError("MeterSimulator", "Simulation could not build a streaming message", error);
						sent = total;
					}
					if (sent >= total)
						StopStreaming();
				}
			});
			streamingTimer = timer;
			var period = (int) Math.Max(1, 1000 / frequency);
			timer.Change(period, period);
		}

		private void StopStreaming()
		{
			streamingTimer?.Dispose();
			streamingTimer = null;
		}

		/// <summary>
		/// A set-up value as the program wrote it, least significant byte first; 0 when not written.
		/// </summary>
		private long GetStreamingSetup(string name)
		{
			byte[] bytes;
			if (!streamingSetup.TryGetValue(name, out bytes))
				return 0;
			long value = 0;
			for (var index = bytes.Length - 1; index >= 0; index--)
				value = value * 256 + bytes[index];
			return value;
		}
	}
}
