using Prism.Mvvm;

namespace Diagnostic.Common.Data
{
    public class clsMPCInputItem : BindableBase
    {
        public clsMPCInputItem()
        {
            
        }

        public void SetMyPoint(string sPoint)
        {
            this._point = sPoint;
        }




        public bool _Initializing = true;


        // To set the read only Property Point

        private string _point;
        public string CalPoint
        {
            get { return this._point; }
            private set
            {
                SetProperty(ref this._point, value);
            }
        }


        private string _voltage;
        public string CalVolt
        {
            get { return this._voltage; }
            set
            {
                SetProperty(ref this._voltage, value);
            }
        }





        private string _offset;
        public string CalOffset
        {
            get { return this._offset; }
            set
            {
                SetProperty(ref this._offset, value);
            }
        }




        private string _gain;
        public string CalGain
        {
            get { return this._gain; }
            set
            {
                SetProperty(ref this._gain, value);
            }
        }
    }
}
