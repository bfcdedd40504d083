// Replaces MigraDoc.DocumentObjectModel.Shapes Image, TextFrame, WrapFormat and their enumerations
// (MigraDoc 1.5x API), as far as the project places them: an image beside the current line, aligned
// within the page margins, and an empty frame that takes vertical room in the page body.
namespace MigraDoc.DocumentObjectModel.Shapes
{
    public class Image
    {
        internal Unit? height;

        internal Image(string name)
        {
            Name = name;
            WrapFormat = new WrapFormat();
        }

        /// <summary>The image file (BMP, PNG or JPEG); a relative path is taken from the current directory.</summary>
        internal string Name { get; }

        /// <summary>Unset: the image's own height.</summary>
        public Unit Height
        {
            get => height ?? 0;
            set => height = value;
        }

        /// <summary>The width follows the height in the image's own proportions.</summary>
        public bool LockAspectRatio { get; set; }

        public RelativeVertical RelativeVertical { get; set; }

        public RelativeHorizontal RelativeHorizontal { get; set; }

        public ShapePosition Top { get; set; }

        public ShapePosition Left { get; set; }

        public WrapFormat WrapFormat { get; }
    }

    public class TextFrame
    {
        /// <summary>The vertical room the frame takes in the flow.</summary>
        public Unit Height { get; set; }
    }

    public class WrapFormat
    {
        internal WrapFormat()
        {
        }

        public WrapStyle Style { get; set; }
    }

    public enum WrapStyle
    {
        /// <summary>The shape takes its height in the flow; what follows comes below it.</summary>
        TopBottom,

        /// <summary>The shape takes no room; what follows is laid out as if it were not there.</summary>
        Through
    }

    /// <summary>What a shape's Top is measured from.</summary>
    public enum RelativeVertical
    {
        /// <summary>The top of the line where the shape stands in the flow.</summary>
        Line
    }

    /// <summary>What a shape's Left is measured from.</summary>
    public enum RelativeHorizontal
    {
        /// <summary>The area between the page's left and right margins.</summary>
        Margin
    }

    public enum ShapePosition
    {
        /// <summary>At the start (top or left) of the reference area.</summary>
        Undefined,
        Top,
        Right
    }
}
