/*
 * Watches WMI for USB hub creation and deletion events and follows one device at a time. The first
 * insertion seen while nothing is tracked stores that hub's DeviceID, or its PNPDeviceID if
 * DeviceID is empty, and logs it. A removal whose id matches the stored one disconnects the
 * communication service and clears the id, so the next insertion is tracked again. Start creates
 * both watchers and resets tracking. Stop detaches and disposes them. The handlers run on WMI's
 * event threads and share the deviceId field.
 */
using Diagnostic.Common.Communication;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using System;
using System.Management;
using System.Reflection;
using System.Threading;

namespace DiagnosticGui.Communication;

public class USBDeviceMonitor : ICommunicationMonitor
{
    /// <summary>
    /// WITHIN 2 lets WMI poll for new Win32_USBHub instances every 2 seconds, so an insertion can
    /// be reported up to that late.
    /// </summary>
    private const string WqlQueryCreation = "SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'";

    private const string WqlQueryDeletion = "SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'";

    private const string DeviceIdKey = "DeviceID";

    private const string PNPDeviceIdKey = "PNPDeviceID";

    private readonly ICommunicationService communicationService;

    private ManagementEventWatcher? insertWatcher;

    private ManagementEventWatcher? removeWatcher;

    /// <summary>
    /// Null or empty means no device is tracked, and the next insertion will be taken.
    /// </summary>
    private string? deviceId;

    public USBDeviceMonitor(ICommunicationService communicationService)
    {
        this.communicationService = communicationService;
    }

    public void Start()
    {
        this.insertWatcher = new ManagementEventWatcher(new WqlEventQuery(WqlQueryCreation));
        this.insertWatcher.EventArrived += this.DeviceInsertedEvent;
        this.insertWatcher.Start();

        this.removeWatcher = new ManagementEventWatcher(new WqlEventQuery(WqlQueryDeletion));
        this.removeWatcher.EventArrived += this.DeviceRemovedEvent;
        this.removeWatcher.Start();

        // Any id left from an earlier run is dropped.
        this.deviceId = string.Empty;
    }

    public void Stop()
    {
        // A Stop before Start finds both watchers null and does nothing.
        if (this.insertWatcher is not null)
        {
            this.insertWatcher.Stop();
            this.insertWatcher.EventArrived -= this.DeviceInsertedEvent;
            this.insertWatcher.Dispose();
        }

        if (this.removeWatcher is not null)
        {
            this.removeWatcher.Stop();
            this.removeWatcher.EventArrived -= this.DeviceRemovedEvent;
            this.removeWatcher.Dispose();
        }
    }

    private void DeviceInsertedEvent(object sender, EventArrivedEventArgs e)
    {
        // TargetInstance is the Win32_USBHub instance that appeared.
        var baseObject = (ManagementBaseObject)e.NewEvent["TargetInstance"];

        // Later insertions are ignored while a device is tracked.
        if (string.IsNullOrEmpty(this.deviceId))
        {
            this.deviceId = baseObject[DeviceIdKey]?.ToString();

            if (string.IsNullOrEmpty(this.deviceId))
            {
                this.deviceId = baseObject[PNPDeviceIdKey]?.ToString();
            }

            LogFile.LogInfo(MethodBase.GetCurrentMethod()?.Name, $"Device {this.deviceId} inserted.");
        }
    }
    private void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
    {
        var baseObject = (ManagementBaseObject)e.NewEvent["TargetInstance"];

        if (!string.IsNullOrEmpty(this.deviceId))
        {
            var id = baseObject["DeviceID"]?.ToString();

            if (string.IsNullOrEmpty(id))
            {
                id = baseObject[PNPDeviceIdKey]?.ToString();
            }

            // If neither key yields an id, it is null or empty and never equals the tracked
            // non-empty id.
            if (string.Equals(this.deviceId, id))
            {
                // Only the tracked device's removal disconnects and clears the tracked id, so
                // tracking restarts at the next insertion.
                this.communicationService.Disconnect(CancellationToken.None);
                LogFile.LogInfo(MethodBase.GetCurrentMethod()?.Name, $"Device {this.deviceId} removed.");
                this.deviceId = string.Empty;
            }
        }
    }
}
