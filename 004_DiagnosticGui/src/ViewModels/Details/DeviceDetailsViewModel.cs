using Diagnostic.Common.Constants;
using Diagnostic.Common.Data.Abstract;

namespace DiagnosticGui.ViewModels.Details
{
    /// <summary>
    /// Identity of the connected device, filled in while connecting (pick-list captions by
    /// property name).
    /// </summary>
    public class DeviceDetailsViewModel : BindableKeyValue
    {
        public DeviceType DeviceType { get => deviceType; set => SetProperty(ref deviceType, value); }

        public VendorID VendorId { get => vendorId; set => SetProperty(ref vendorId, value); }

        public string MacId { get => macId; set => SetProperty(ref macId, value); }

        public string FirmwareVersionLabel { get => firmwareVersionLabel; set => SetProperty(ref firmwareVersionLabel, value); }

        public string FirmwareVersion { get => firmwareVersion; set => SetProperty(ref firmwareVersion, value); }

        public string DaugtherCardVersion { get => daugtherCardVersion; set => SetProperty(ref daugtherCardVersion, value); }

        public string BootloaderVersion { get => bootloaderVersion; set => SetProperty(ref bootloaderVersion, value); }

        public string SerialNumber { get => serialNumber; set => SetProperty(ref serialNumber, value); }

        public string ModelNumber { get => modelNumber; set => SetProperty(ref modelNumber, value); }

        public string MeterTag { get => meterTag; set => SetProperty(ref meterTag, value); }

        public string MeterType { get => meterType; set => SetProperty(ref meterType, value); }

        public string SensorType { get => sensorType; set => SetProperty(ref sensorType, value); }

        public string Material { get => material; set => SetProperty(ref material, value); }

        public string BodySize { get => bodySize; set => SetProperty(ref bodySize, value); }

        public string ManufDate { get => manufDate; set => SetProperty(ref manufDate, value); }

        public string CalDate { get => calDate; set => SetProperty(ref calDate, value); }

        public string FieldConfigDate { get => fieldConfigDate; set => SetProperty(ref fieldConfigDate, value); }

        private DeviceType deviceType;
        private VendorID vendorId;
        private string macId = string.Empty;
        private string firmwareVersionLabel = "Firmware Version: ";
        private string firmwareVersion = string.Empty;
        private string daugtherCardVersion = string.Empty;
        private string bootloaderVersion = string.Empty;
        private string serialNumber = string.Empty;
        private string modelNumber = string.Empty;
        private string meterTag = string.Empty;
        private string meterType = string.Empty;
        private string sensorType = string.Empty;
        private string material = string.Empty;
        private string bodySize = string.Empty;
        private string manufDate = string.Empty;
        private string calDate = string.Empty;
        private string fieldConfigDate = string.Empty;
    }
}
