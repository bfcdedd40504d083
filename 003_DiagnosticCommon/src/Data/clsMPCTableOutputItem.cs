using Prism.Mvvm;

namespace Diagnostic.Common.Data
{
    public class clsMPCTableOutputItem : BindableBase
    {
        // To set the read only Property Point
        private string _point;

        public string CalPoint
        {
            get { return _point; }
            private set
            {
                SetProperty(ref _point, value);
            }
        }
        public void SetMyPoint(string sPoint)
        {
            _point = sPoint;
        }

        public bool _Initializing = true;

        private string _measuredtimesec;
        public string CalMeasuredTimeSec
        {
            get { return _measuredtimesec; }
            set
            {
                SetProperty(ref this._measuredtimesec, value);
            }
        }

        private string _measuredpulses;
        public string CalMeasuredPulses
        {
            get { return _measuredpulses; }
            set
            {
                SetProperty(ref this._measuredpulses, value);
            }
        }

        private string _actualflowgpm;
        public string CalActualFlowGPM
        {
            get { return _actualflowgpm; }
            set
            {
                SetProperty(ref this._actualflowgpm, value);
            }
        }

        public clsMPCTableOutputItem()
        {
        }
    }
}
