using DiagnosticGui.Constants;

namespace DiagnosticGui.Events.EventArgs
{
    /// <summary>
    /// The indicator and the state it moves to.
    /// </summary>
    public class LedStateChangedDetails
    {
        public LedStateChangedDetails(FirmwareLed led, FirmwareLedState state)
        {
            Led = led;
            State = state;
        }

        public FirmwareLed Led { get; }

        public FirmwareLedState State { get; }
    }
}
