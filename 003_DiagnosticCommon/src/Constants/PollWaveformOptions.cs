/*
 * Named choices for polling waveform and numbers on or off; NONE is zero, the default value.
 */
namespace Diagnostic.Common.Constants
{
    public enum PollWaveformOptions
    {
        NONE,
        POLL_NUMBERS_ONLY,
        POLL_WAVE_ONLY,
        POLL_WAVE_NUMBERS,
        POLL_NUMBERS_OFF,
        POLL_WAVE_OFF,
    }
}
