using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Details
{
    /// <summary>
    /// Tracks firmware update progress. Active and canceled are kept mutually exclusive; paused is
    /// a pause of an active update, so pausing leaves it active.
    /// </summary>
    public class FirmwareStateDetailsViewModel : BindableBase
    {
        private bool forceNoLogging = true;
        public bool ForceNoLogging
        {
            get => forceNoLogging;
            set => SetProperty(ref forceNoLogging, value);
        }

        private bool updateActive = false;
        public bool UpdateActive
        {
            get => this.updateActive;
            set
            {
                // Only a change to true clears the other flags. Setting a flag to false leaves the
                // others alone. The nested setters do not loop, because each one sets the others
                // to false, and false never triggers further clearing.
                if (SetProperty(ref this.updateActive, value) && value)
                {
                    UpdatePaused = false;
                    UpdateCanceled = false;
                }
            }
        }

        private bool updatePaused = false;
        public bool UpdatePaused
        {
            get => this.updatePaused;
            set
            {
                // The update stays active while paused: the controller's Pause (to resume) and
                // Cancel act only on an active update.
                if (SetProperty(ref this.updatePaused, value) && value)
                {
                    UpdateCanceled = false;
                }
            }
        }

        private bool updateCanceled = false;
        public bool UpdateCanceled
        {
            get => this.updateCanceled;
            set
            {
                if (SetProperty(ref this.updateCanceled, value) && value)
                {
                    UpdatePaused = false;
                    UpdateActive = false;
                }
            }
        }

        /// <summary>
        /// Clears all three flags, which puts the update back in its idle state.
        /// </summary>
        public void Off()
        {
            UpdateActive = false;
            UpdateCanceled = false;
            UpdatePaused = false;
        }

    }

}
