/*
 * Fixed integer indexes named for four temperatures and two channels; Temperature3 is 7 and
 * Temperature4 is 6, so their order is reversed.
 */
namespace DiagnosticGui.Constants
{
    public static class ProfileDataLayout
    {
        public static readonly int Temperature1 = 2;
        public static readonly int Temperature2 = 3;
        public static readonly int Temperature3 = 7;
        public static readonly int Temperature4 = 6;

        public static readonly int Channel1 = 0;
        public static readonly int Channel2 = 1;
    }
}
