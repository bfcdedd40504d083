/*
 * Describes a simulated device built on a state controller over States: it holds a byte Buffer,
 * takes input through Execute and handles data through Process.
 */
using System;
using System.Collections.Generic;

using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Util.Abstract;

using Diagnostic.Common.Constants;
using Diagnostic.Simulation.Constants;
using Diagnostic.Simulation.Controller;

namespace Diagnostic.Simulation.Device.Abstract
{
    public interface ISimulator<TInput, TData> : IStateController<States>
    {
	    IList<byte> Buffer { get; }

	    void Execute(TInput input);
	    void Process(TData data);
    }
}
