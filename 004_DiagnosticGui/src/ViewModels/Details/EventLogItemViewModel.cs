/*
 * A serializable record of one event log entry: its time, EventLogType and an untyped value.
 */
using System;

using Diagnostic.Common.Constants;

namespace DiagnosticGui.ViewModels.Details
{

   [Serializable]
   public class EventLogItemViewModel
   {
      public DateTime Date { get; set; }
      public EventLogType Type { get; set; }
      public object Value { get; set; }
   }
}
