// Stand-in for ICSharpCode.AvalonEdit's SimpleHighlightingBrush (not served by the package registry here):
// one solid WPF colour used by a HighlightingColor.
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public sealed class SimpleHighlightingBrush
    {
        private readonly SolidColorBrush brush;

        public SimpleHighlightingBrush(Color color)
        {
            brush = new SolidColorBrush(color);
            // Frozen, so one brush can be shared between editors and threads.
            brush.Freeze();
        }

        /// <summary>The WPF brush that paints this colour.</summary>
        public Brush GetBrush()
        {
            return brush;
        }

        public override string ToString()
        {
            return brush.Color.ToString();
        }
    }
}
