/*
 * Holds a label, tooltip and value; the LabelTime and LabelDate subtypes mark date and time rows
 * for NetworkDataService.
 */
namespace DiagnosticGui.Service
{
    public class LabelValue : ILabelValue
    {
        public string Label { get; set; }
        public string ToolTip { get; set; }
        public object Value { get; set; }
    }
  public class LabelTime : LabelValue
  {
  }
  public class LabelDate : LabelValue
  {
  }

}
