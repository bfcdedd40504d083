// Replaces MigraDoc.DocumentObjectModel.Borders and Border (MigraDoc 1.5x API): the lines around
// table cells. A table's borders apply to every cell; a row's borders override them for its cells.
namespace MigraDoc.DocumentObjectModel
{
    public class Borders
    {
        private Unit width;

        internal Borders()
        {
        }

        internal Border Top { get; } = new Border();

        internal Border Left { get; } = new Border();

        internal Border Right { get; } = new Border();

        public Border Bottom { get; } = new Border();

        /// <summary>Sets the width of all four sides.</summary>
        public Unit Width
        {
            get => width;
            set
            {
                width = value;
                Top.Width = value;
                Left.Width = value;
                Right.Width = value;
                Bottom.Width = value;
            }
        }
    }

    public class Border
    {
        internal Unit? width;

        internal Border()
        {
        }

        /// <summary>The line width; 0 draws no line.</summary>
        public Unit Width
        {
            get => width ?? 0;
            set => width = value;
        }
    }
}
