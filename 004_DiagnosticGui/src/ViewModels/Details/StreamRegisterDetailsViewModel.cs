namespace DiagnosticGui.ViewModels.Details
{
    /// <summary>
    /// The attributes selected for streaming.
    /// </summary>
    public class StreamRegisterDetailsViewModel : RegisterDetailsViewModelBase
    {
        public StreamRegisterDetailsViewModel() : base("StreamRegister")
        {
        }
    }
}
