// Replaces MigraDoc.DocumentObjectModel.Paragraph and TextFormat (MigraDoc 1.5x API): a paragraph of
// plain and bold text runs and line breaks, wrapped to its area's width when rendered.
using System;
using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel
{
    public class Paragraph
    {
        internal Paragraph()
        {
            Format = new ParagraphFormat();
        }

        internal readonly List<TextRun> Runs = new List<TextRun>();

        /// <summary>Overrides the format that the paragraph takes from its style and container.</summary>
        public ParagraphFormat Format { get; }

        public void AddText(string text)
        {
            Runs.Add(new TextRun(text, null));
        }

        public void AddFormattedText(string text, TextFormat textFormat)
        {
            Runs.Add(new TextRun(text, textFormat.HasFlag(TextFormat.Bold) ? true : (bool?)null));
        }

        public void AddLineBreak()
        {
            Runs.Add(TextRun.LineBreak);
        }
    }

    [Flags]
    public enum TextFormat
    {
        Bold = 1
    }

    /// <summary>A piece of text with its own bold setting (null: as the paragraph), or a line break.</summary>
    internal class TextRun
    {
        internal static readonly TextRun LineBreak = new TextRun(null, null);

        internal TextRun(string text, bool? bold)
        {
            Text = text;
            Bold = bold;
        }

        internal string Text { get; }

        internal bool? Bold { get; }

        internal bool IsLineBreak => Text == null;
    }
}
