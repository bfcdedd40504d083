namespace DiagnosticGui.ViewModels.Details
{
    /// <summary>
    /// The attributes selected for recording and export.
    /// </summary>
    public class LogRegisterDetailsViewModel : RegisterDetailsViewModelBase
    {
        public LogRegisterDetailsViewModel() : base("LogRegister")
        {
        }
    }
}
