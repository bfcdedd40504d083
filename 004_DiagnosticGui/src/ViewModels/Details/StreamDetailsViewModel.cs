using System.Collections.ObjectModel;
using Diagnostic.Common.Data.Abstract;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Details
{
    /// <summary>
    /// Streaming settings saved under "Streaming"; StreamSelectedAttributes and StreamAttributeTag
    /// are meant as one choice, though the setters do not enforce that.
    /// </summary>
    public class StreamDetailsViewModel : BindableBase, IStoreValues
    {
        [Ignore]
        public string Section => "Streaming";

        [Ignore]
        public bool StreamingIsActive { get => streamingIsActive; set => SetProperty(ref streamingIsActive, value); }

        [Ignore]
        public ObservableCollection<string> StreamTags { get; } = new();

        public string StreamTag { get => streamTag; set => SetProperty(ref streamTag, value); }

        public bool StreamSelectedAttributes { get => streamSelectedAttributes; set => SetProperty(ref streamSelectedAttributes, value); }

        public bool StreamAttributeTag { get => streamAttributeTag; set => SetProperty(ref streamAttributeTag, value); }

        public double StreamRateCycles { get => streamRateCycles; set => SetProperty(ref streamRateCycles, value); }

        public double StreamDuration { get => streamDuration; set => SetProperty(ref streamDuration, value); }

        public bool OpenAfterStreaming { get => openAfterStreaming; set => SetProperty(ref openAfterStreaming, value); }

        public bool PromptForExportFilename { get => promptForExportFilename; set => SetProperty(ref promptForExportFilename, value); }

        private bool streamingIsActive;
        private string streamTag;
        private bool streamSelectedAttributes = true;
        private bool streamAttributeTag;
        private double streamRateCycles;
        private double streamDuration;
        private bool openAfterStreaming;
        private bool promptForExportFilename;
    }
}
