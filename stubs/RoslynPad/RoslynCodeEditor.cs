// Stand-in for RoslynPad.Editor's RoslynCodeEditor (not served by the package registry here): a plain WPF
// text box editing one C# document of a RoslynHost. Its text is the document's text: edits go into the
// host's workspace, and changes made in the workspace (format, comment, rename) come back into the box.
// There is no per-token colouring; the whole text takes the colours of plain text.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Highlighting;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Classification;
using Microsoft.CodeAnalysis.Text;
using RoslynPad.Roslyn;

namespace RoslynPad.Editor
{
    public class RoslynCodeEditor : TextBox
    {
        private RoslynHost host;
        private DocumentId documentId;
        private bool isHostAttached;
        private bool isUpdatingText;

        public RoslynCodeEditor()
        {
            Document = new ICSharpCode.AvalonEdit.Document.TextDocument();
            Document.TextChanged += OnDocumentTextChanged;

            AcceptsReturn = true;
            AcceptsTab = true;
            TextWrapping = TextWrapping.NoWrap;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            FontFamily = new FontFamily("Consolas");

            Loaded += (sender, args) => AttachHost();
            Unloaded += (sender, args) => DetachHost();
        }

        /// <summary>The edited text; it always equals the text box's text.</summary>
        public ICSharpCode.AvalonEdit.Document.TextDocument Document { get; }

        /// <summary>
        /// Shows the text as a new C# document of the host and returns that document's id. The whole
        /// text takes the colours the given map has for plain text. A second call moves the editor to
        /// a new document; the working directory is where the document's file path lies.
        /// </summary>
        public DocumentId Initialize(RoslynHost roslynHost, IClassificationHighlightColors highlightColors, string workingDirectory, string documentText)
        {
            if (roslynHost == null)
            {
                throw new ArgumentNullException(nameof(roslynHost));
            }

            DetachHost();
            host = null;
            documentId = null;

            Document.Text = documentText;
            ApplyColors(highlightColors);

            host = roslynHost;
            documentId = host.AddDocument(Document.Text, workingDirectory);
            AttachHost();
            return documentId;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!isUpdatingText)
            {
                Document.Text = Text;
            }
        }

        private void OnDocumentTextChanged(object sender, EventArgs e)
        {
            if (!string.Equals(Text, Document.Text, StringComparison.Ordinal))
            {
                // Text set from the document (by Initialize or by the workspace): keep the caret
                // where it was, as far as the new text reaches.
                var caret = CaretIndex;
                isUpdatingText = true;
                try
                {
                    Text = Document.Text;
                }
                finally
                {
                    isUpdatingText = false;
                }
                CaretIndex = Math.Min(caret, Text.Length);
            }

            if (host != null && documentId != null)
            {
                var document = host.GetDocument(documentId);
                if (document != null && document.TryGetText(out var current) && current.ToString() == Document.Text)
                {
                    return;
                }
                if (document != null)
                {
                    host.UpdateDocument(document.WithText(SourceText.From(Document.Text)));
                }
            }
        }

        private void OnHostDocumentTextChanged(DocumentId changedId, SourceText text)
        {
            if (changedId != documentId)
            {
                return;
            }

            // The workspace may be changed from a worker thread; the text box is changed on its own.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnHostDocumentTextChanged(changedId, text)));
                return;
            }
            Document.Text = text.ToString();
        }

        private void AttachHost()
        {
            if (host != null && documentId != null && !isHostAttached)
            {
                host.DocumentTextChanged += OnHostDocumentTextChanged;
                isHostAttached = true;

                // Catch up with changes made while the editor was unloaded.
                var document = host.GetDocument(documentId);
                if (document != null)
                {
                    Document.Text = document.GetTextAsync().GetAwaiter().GetResult().ToString();
                }
            }
        }

        private void DetachHost()
        {
            if (host != null && isHostAttached)
            {
                host.DocumentTextChanged -= OnHostDocumentTextChanged;
                isHostAttached = false;
            }
        }

        private void ApplyColors(IClassificationHighlightColors highlightColors)
        {
            var plainText = highlightColors?.GetBrush(ClassificationTypeNames.Text);
            if (plainText == null)
            {
                return;
            }
            if (plainText.Foreground != null)
            {
                Foreground = plainText.Foreground.GetBrush();
            }
            if (plainText.Background != null)
            {
                Background = plainText.Background.GetBrush();
            }
            if (plainText.FontWeight.HasValue)
            {
                FontWeight = plainText.FontWeight.Value;
            }
        }
    }
}
