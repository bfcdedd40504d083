using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Diagnostic.Common.Communication.Port;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util.Abstract;
using Diagnostic.Simulation.Constants;
using Diagnostic.Simulation.Controller;
using Diagnostic.Simulation.Device;

using Prism.Ioc;

namespace Diagnostic.Simulation.Communication.Port
{
	/// <summary>
	/// The port used in Simulation mode: what the program writes goes to the simulated meter, and
	/// the meter's replies and streaming messages are read back. The meter answers from the
	/// database loaded in the data service.
	/// </summary>
	public class SerialPortSimulation : ISerialPort
	{
		private readonly MeterSimulator device;

		public SerialPortSimulation(IDataService dataService, IContainerProvider container)
		{
			device = new MeterSimulator(() => dataService.Database, new ResponseController(container.Resolve<IResourceUtil>()));
		}

		public bool IsOpen => device.State != States.STAND_BY && device.State != States.DISCONNECTED;

		public int BytesToRead
		{
			get
			{
				lock (device.Buffer)
				{
					return device.Buffer.Count;
				}
			}
		}

		public string PortName { get; set; }

		public int BaudRate { get; set; }

		public int WriteTimeout { get; set; }

		/// <summary>
		/// How long Read and ReadByte wait for a byte, in milliseconds; 0 or less does not wait.
		/// </summary>
		public int ReadTimeout { get; set; }

		public void Open()
		{
			device.Execute(DeviceCommands.CONNECT);
		}

		public void Close()
		{
			device.Execute(DeviceCommands.DISCONNECT);
		}

		public int ReadByte()
		{
			var buffer = new byte[1];
			Read(buffer, 0, 1);
			return buffer[0];
		}

		/// <summary>
		/// Reads the bytes that are due, at most count; throws TimeoutException when none comes
		/// within ReadTimeout.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			var watch = Stopwatch.StartNew();
			while (true)
			{
				lock (device.Buffer)
				{
					var length = Math.Min(count, device.Buffer.Count);
					if (length > 0)
					{
						for (var index = 0; index < length; index++)
							buffer[offset + index] = device.Buffer[index];
						if (length == device.Buffer.Count)
							device.Buffer.Clear();
						else
							for (var index = 0; index < length; index++)
								device.Buffer.RemoveAt(0);
						return length;
					}
				}

				if (watch.ElapsedMilliseconds >= ReadTimeout)
					throw new TimeoutException("The simulated meter has no reply due.");
				Thread.Sleep(1);
			}
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			device.Process(buffer.Skip(offset).Take(count).ToArray());
		}

		public void DiscardInBuffer()
		{
			lock (device.Buffer)
			{
				device.Buffer.Clear();
			}
		}
	}
}
