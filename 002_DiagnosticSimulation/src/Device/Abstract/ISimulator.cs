using System;
using System.Collections.Generic;

using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Controller.Services.Interface;
using Diagnostic.Common.Device.Abstract;
using Diagnostic.Common.Device.Services.Interface;
using Diagnostic.Common.Exception.Services.Interface;
using Diagnostic.Common.Logger.Services.Interface;
using Diagnostic.Common.Util.Abstract;

using Diagnostic.Common.Constants;
using Diagnostic.Common.Controller;
using Diagnostic.Simulation.Constants;
using Diagnostic.Simulation.Controller;

namespace Diagnostic.Simulation.Device.Abstract
{
    /// <summary>
    /// A simulated device with a state machine over States that takes input and processes data.
    /// </summary>
    public interface ISimulator<TInput, TData> : IStateController<States>
    {
	    /// <summary>
	    /// Holds the bytes the simulator has received or produced so far.
	    /// </summary>
	    IList<byte> Buffer { get; }

	    /// <summary>
	    /// Handles a single input for the device.
	    /// </summary>
	    void Execute(TInput input);
	    void Process(TData data);
    }
}
