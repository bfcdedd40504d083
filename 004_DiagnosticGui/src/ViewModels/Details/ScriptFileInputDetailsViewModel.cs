namespace DiagnosticGui.ViewModels.Details
{
    /// <summary>
    /// The terminal's script file input; like the other file inputs its path is fixed while
    /// connected.
    /// </summary>
    public class ScriptFileInputDetailsViewModel : StateFileInputDetailsViewModel
    {
        public ScriptFileInputDetailsViewModel(string section) : base(section)
        {
        }
    }
}
