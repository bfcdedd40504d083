// Stand-in for ICSharpCode.AvalonEdit's HighlightingColor (not served by the package registry here):
// the colours and weight given to one kind of highlighted text, freezable once it is shared.
using System;
using System.Windows;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public class HighlightingColor
    {
        private SimpleHighlightingBrush foreground;
        private SimpleHighlightingBrush background;
        private FontWeight? fontWeight;

        /// <summary>Text colour; null leaves the editor's own colour.</summary>
        public SimpleHighlightingBrush Foreground
        {
            get => foreground;
            set { CheckNotFrozen(); foreground = value; }
        }

        /// <summary>Colour behind the text; null leaves the editor's own background.</summary>
        public SimpleHighlightingBrush Background
        {
            get => background;
            set { CheckNotFrozen(); background = value; }
        }

        /// <summary>Font weight; null leaves the editor's own weight.</summary>
        public FontWeight? FontWeight
        {
            get => fontWeight;
            set { CheckNotFrozen(); fontWeight = value; }
        }

        public bool IsFrozen { get; private set; }

        /// <summary>After this call every setter throws; freezing twice does nothing more.</summary>
        public void Freeze()
        {
            IsFrozen = true;
        }

        private void CheckNotFrozen()
        {
            if (IsFrozen)
            {
                throw new InvalidOperationException("The highlighting color is frozen and cannot be changed.");
            }
        }
    }
}
