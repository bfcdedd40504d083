using Diagnostic.Common.Events.Args;
using Prism.Events;

namespace Diagnostic.Common.Events
{
    /// <summary>
    /// Asks the open dialogs to update or close.
    /// </summary>
    public class DialogEvent : PubSubEvent<DialogEventArgs>
    {
    }
}
