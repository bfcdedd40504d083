// Replaces MigraDoc.DocumentObjectModel.Style and Styles (MigraDoc 1.5x API): named paragraph
// formats. "Normal" is the base of all; "Header" and "Footer" are the styles of page headers and
// footers and take what they do not set from "Normal".
using System;
using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel
{
    public class Style
    {
        internal Style(string name, string baseStyleName)
        {
            Name = name;
            BaseStyleName = baseStyleName;
            ParagraphFormat = new ParagraphFormat();
        }

        internal string Name { get; }

        internal string BaseStyleName { get; }

        /// <summary>The font of the style's paragraph format.</summary>
        public Font Font => ParagraphFormat.Font;

        public ParagraphFormat ParagraphFormat { get; }
    }

    public class Styles
    {
        private readonly Dictionary<string, Style> styles = new Dictionary<string, Style>(StringComparer.OrdinalIgnoreCase);

        internal Styles()
        {
            Style normal = new Style(StyleNames.Normal, null);
            normal.Font.Name = "Arial";
            normal.Font.Size = 10;
            styles.Add(normal.Name, normal);
            styles.Add(StyleNames.Header, new Style(StyleNames.Header, StyleNames.Normal));
            styles.Add(StyleNames.Footer, new Style(StyleNames.Footer, StyleNames.Normal));
        }

        /// <summary>The style of that name, or null when the document has none.</summary>
        public Style this[string name] => name != null && styles.TryGetValue(name, out Style style) ? style : null;

        /// <summary>The style and its bases, the base-most first; an unknown name gives "Normal".</summary>
        internal IEnumerable<Style> Chain(string name)
        {
            Stack<Style> chain = new Stack<Style>();
            Style style = this[name] ?? this[StyleNames.Normal];
            while(style != null && !chain.Contains(style))
            {
                chain.Push(style);
                style = this[style.BaseStyleName];
            }

            return chain;
        }
    }

    internal static class StyleNames
    {
        internal const string Normal = "Normal";
        internal const string Header = "Header";
        internal const string Footer = "Footer";
    }
}
