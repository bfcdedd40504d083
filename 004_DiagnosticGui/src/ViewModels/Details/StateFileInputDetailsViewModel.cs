/*
 * Ties a file-path input to application state. On CONNECTED, Update disables editing the path, on
 * DISCONNECTED it enables it, and any other state leaves IsFilePathEnabled as it was. The section
 * name passes unchanged to the base.
 */
using Diagnostic.Common.Observer.Abstract;

using Diagnostic.Common.ViewModels.Details;

using DiagnosticGui.Constants;

namespace DiagnosticGui.ViewModels.Details
{
    public class StateFileInputDetailsViewModel : FileInputDetailsViewModel, INotified<ApplicationStates>
    {
        public StateFileInputDetailsViewModel(string section) : base(section)
        {

        }

        public void Update(ApplicationStates state)
        {

            switch (state)
            {
                case ApplicationStates.CONNECTED:
                    IsFilePathEnabled = false;
                    break;
                case ApplicationStates.DISCONNECTED:
                    IsFilePathEnabled = true;
                    break;
            }

        }

    }
}
