namespace Diagnostic.Common.Constants
{
    /// <summary>
    /// Attributes the program names directly; callers take the member name (nameof) as the
    /// attribute name.
    /// </summary>
    public enum WellKnownAttributes
    {
        /// <summary>
        /// Flow data of electrode 1, the default waveform attribute.
        /// </summary>
        FlowDataElectrode1
    }
}
