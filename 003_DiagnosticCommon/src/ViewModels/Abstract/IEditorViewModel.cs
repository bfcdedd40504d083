/*
 * Contract for a code editor view model that holds a Roslyn host, a document id, the code text,
 * and a callback returning the current selection span.
 */
using System;
using System.ComponentModel;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

using RoslynPad.Roslyn;

namespace Diagnostic.Common.ViewModels.Abstract
{
    public interface IEditorViewModel : INotifyPropertyChanged
    {
        DocumentId DocumentId { get; set; }

        RoslynHost Host { get; set; }

        Func<TextSpan> GetSelection { get; set; }

        string Code { get; set; }
    }
}
