// Stand-in for RoslynPad.Roslyn's RenameHelper (not served by the package registry here): finds the
// symbol a rename at a text position would act on, with Roslyn's SymbolFinder.
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;

namespace RoslynPad.Roslyn.Rename
{
    public static class RenameHelper
    {
        /// <summary>
        /// The symbol at the position (or the one just ending there, when the caret sits right after a
        /// name), or null when nothing there can be renamed: no symbol, or a symbol not declared in
        /// the source (framework types and members). A constructor stands for its type.
        /// </summary>
        public static async Task<ISymbol> GetRenameSymbol(Document document, int position)
        {
            if (document == null)
            {
                return null;
            }

            var text = await document.GetTextAsync().ConfigureAwait(false);
            if (position < 0 || position > text.Length)
            {
                return null;
            }

            var symbol = await SymbolFinder.FindSymbolAtPositionAsync(document, position).ConfigureAwait(false);
            if (symbol == null && position > 0)
            {
                symbol = await SymbolFinder.FindSymbolAtPositionAsync(document, position - 1).ConfigureAwait(false);
            }
            if (symbol == null)
            {
                return null;
            }

            if (symbol is IMethodSymbol method &&
                (method.MethodKind == MethodKind.Constructor || method.MethodKind == MethodKind.StaticConstructor || method.MethodKind == MethodKind.Destructor))
            {
                symbol = method.ContainingType;
            }

            if (symbol.IsImplicitlyDeclared || !symbol.Locations.Any(location => location.IsInSource))
            {
                return null;
            }
            return symbol;
        }
    }
}
