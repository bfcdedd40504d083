/*
 * Event data for an activity indicator: whether it is active and whether its progress is
 * indeterminate. Both default to false with the parameterless constructor.
 */
using System;

namespace Diagnostic.Common.Events.Args
{
    public class ActivityArgs : EventArgs
    {
        public bool IsActive { get; set; }
        public bool IsIndeterminate { get; set; }

        public ActivityArgs()
        { }

        public ActivityArgs(bool isActive)
        {
            IsActive = isActive;
        }

        public ActivityArgs(bool isActive, bool isIndeterminate)
        {
            IsActive = isActive;
            IsIndeterminate = isIndeterminate;
        }
    }
}
