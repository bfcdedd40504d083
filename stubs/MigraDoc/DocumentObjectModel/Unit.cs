// Replaces MigraDoc.DocumentObjectModel.Unit (MigraDoc 1.5x API) for the project's PDF documents:
// a length kept in points, given as a number of points or as a string such as "1 cm" or "16cm".
using System;
using System.Globalization;

namespace MigraDoc.DocumentObjectModel
{
    public struct Unit
    {
        private const double PointsPerInch = 72.0;
        private const double PointsPerCentimeter = PointsPerInch / 2.54;

        private readonly double points;

        private Unit(double points)
        {
            this.points = points;
        }

        /// <summary>The length in points (1/72 inch).</summary>
        internal double Point => points;

        public static implicit operator Unit(double points) => new Unit(points);

        /// <summary>A number followed by an optional unit: pt (the default), cm, mm, in or pc.</summary>
        public static implicit operator Unit(string value)
        {
            if(value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            string text = value.Trim().ToLowerInvariant();
            double factor = 1.0;
            string[] suffixes = { "pt", "cm", "mm", "in", "pc" };
            double[] factors = { 1.0, PointsPerCentimeter, PointsPerCentimeter / 10.0, PointsPerInch, 12.0 };
            for(int i = 0; i < suffixes.Length; i++)
            {
                if(text.EndsWith(suffixes[i], StringComparison.Ordinal))
                {
                    factor = factors[i];
                    text = text.Substring(0, text.Length - suffixes[i].Length).TrimEnd();
                    break;
                }
            }

            if(!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                throw new FormatException($"'{value}' is not a length.");
            }

            return new Unit(number * factor);
        }

        public override string ToString() => points.ToString(CultureInfo.InvariantCulture) + "pt";
    }
}
