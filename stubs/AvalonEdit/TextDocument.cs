// Stand-in for ICSharpCode.AvalonEdit's TextDocument (not served by the package registry here):
// the text an editor shows, with a notification whenever it changes.
using System;

namespace ICSharpCode.AvalonEdit.Document
{
    public sealed class TextDocument
    {
        private string text = string.Empty;

        /// <summary>The whole text. Setting a different text raises TextChanged; null counts as empty.</summary>
        public string Text
        {
            get => text;
            set
            {
                var newText = value ?? string.Empty;
                if (string.Equals(text, newText, StringComparison.Ordinal))
                {
                    return;
                }
                text = newText;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler TextChanged;
    }
}
