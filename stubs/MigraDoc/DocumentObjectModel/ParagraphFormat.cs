// Replaces MigraDoc.DocumentObjectModel.ParagraphFormat, Font, ParagraphAlignment and TabAlignment
// (MigraDoc 1.5x API). Only the values a caller sets override those of the style and container.
using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel
{
    public class ParagraphFormat
    {
        internal ParagraphAlignment? alignment;
        internal readonly List<TabStop> TabStops = new List<TabStop>();

        public Font Font { get; } = new Font();

        public ParagraphAlignment Alignment
        {
            get => alignment ?? ParagraphAlignment.Left;
            set => alignment = value;
        }

        /// <summary>
        /// Starts the element on a new page. A table's Format is the default format of the
        /// paragraphs in its cells, where a page break has no meaning.
        /// </summary>
        public bool PageBreakBefore { get; set; }

        /// <summary>Adds a tab stop, measured from the left edge of the paragraph; a stop at the same position is replaced.</summary>
        public void AddTabStop(Unit position, TabAlignment alignment)
        {
            TabStops.RemoveAll(x => x.Position == position.Point);
            TabStops.Add(new TabStop(position.Point, alignment));
        }
    }

    public class Font
    {
        internal string name;
        internal Unit? size;
        internal bool? bold;

        /// <summary>A font family name; a family that this machine lacks is replaced by a similar one.</summary>
        public string Name
        {
            get => name;
            set => name = value;
        }

        public Unit Size
        {
            get => size ?? 0;
            set => size = value;
        }

        public bool Bold
        {
            get => bold ?? false;
            set => bold = value;
        }
    }

    public enum ParagraphAlignment
    {
        Left,
        Center
    }

    public enum TabAlignment
    {
        Center,
        Right
    }

    internal class TabStop
    {
        internal TabStop(double position, TabAlignment alignment)
        {
            Position = position;
            Alignment = alignment;
        }

        internal double Position { get; }

        internal TabAlignment Alignment { get; }
    }
}
