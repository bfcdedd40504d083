// Stand-in for RoslynPad.Editor's IClassificationHighlightColors (not served by the package registry here):
// maps a Roslyn classification type name to the colour the editor gives such text.
using ICSharpCode.AvalonEdit.Highlighting;

namespace RoslynPad.Editor
{
    public interface IClassificationHighlightColors
    {
        /// <summary>
        /// The colour for text of the given classification (a Microsoft.CodeAnalysis.Classification
        /// ClassificationTypeNames value).
        /// </summary>
        HighlightingColor GetBrush(string classificationTypeName);
    }
}
