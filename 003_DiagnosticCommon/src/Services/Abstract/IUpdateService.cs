/*
 * Checks for updates and installs them, both with cancellation, exposing the current and update
 * versions, a string-carrying OnUpdate handler and an UpdateDetected handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Diagnostic.Common.Services.Abstract
{
    public interface IUpdateService
    {
        EventHandler<string> OnUpdate { get; set; }

        EventHandler UpdateDetected { get; set; }

        Version CurrentVersion { get; }

        Version UpdateVersion { get; }

        Task CheckForUpdates(CancellationToken token);

        Task InstallUpdate(CancellationToken token);
    }
}
