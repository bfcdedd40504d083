// Stand-in for RoslynPad.Roslyn's RoslynHost (not served by the package registry here): holds a Roslyn
// AdhocWorkspace (Microsoft.CodeAnalysis.CSharp.Workspaces) with one C# project and document per editor.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Text;

namespace RoslynPad.Roslyn
{
    public class RoslynHost
    {
        /// <summary>Framework assemblies every editor document compiles against, besides the core library.</summary>
        private static readonly string[] FrameworkAssemblyNames =
        {
            "netstandard", "System.Runtime", "System.Collections", "System.Console", "System.Linq",
            "System.Text.RegularExpressions", "System.Threading", "System.Threading.Tasks",
        };

        /// <summary>Namespaces a script document sees without using directives.</summary>
        private static readonly string[] DefaultImports = { "System", "System.Collections.Generic", "System.Linq", "System.Threading.Tasks" };

        private readonly object gate = new object();
        private readonly AdhocWorkspace workspace;
        private readonly ImmutableArray<MetadataReference> references;
        private int documentCount;

        public RoslynHost()
        {
            workspace = new AdhocWorkspace(MefHostServices.DefaultHost);
            references = GetFrameworkReferences();
        }

        /// <summary>
        /// Raised, on the thread that made the change, after a document's text in the workspace was
        /// replaced; the editor showing that document follows it.
        /// </summary>
        internal event Action<DocumentId, SourceText> DocumentTextChanged;

        /// <summary>The document as the workspace holds it now, or null if the host has no such document.</summary>
        public Document GetDocument(DocumentId documentId)
        {
            if (documentId == null)
            {
                return null;
            }
            return workspace.CurrentSolution.GetDocument(documentId);
        }

        /// <summary>
        /// Makes the given document's text the workspace's text for that document, whatever solution
        /// the document was taken from (a formatted or renamed copy). Unknown documents are ignored.
        /// </summary>
        public void UpdateDocument(Document document)
        {
            if (document == null)
            {
                return;
            }

            var text = document.TryGetText(out var knownText) ? knownText : document.GetTextAsync().GetAwaiter().GetResult();
            lock (gate)
            {
                var solution = workspace.CurrentSolution;
                if (!solution.ContainsDocument(document.Id))
                {
                    return;
                }
                if (!workspace.TryApplyChanges(solution.WithDocumentText(document.Id, text)))
                {
                    return;
                }
            }
            DocumentTextChanged?.Invoke(document.Id, text);
        }

        /// <summary>
        /// Adds a C# script project with one document holding the text; its file path lies in the
        /// working directory. Returns the new document's id.
        /// </summary>
        internal DocumentId AddDocument(string text, string workingDirectory)
        {
            lock (gate)
            {
                var number = Interlocked.Increment(ref documentCount);
                var name = "Script" + number;
                var directory = string.IsNullOrEmpty(workingDirectory) ? Environment.CurrentDirectory : workingDirectory;

                var parseOptions = new CSharpParseOptions(LanguageVersion.Latest, DocumentationMode.Parse, SourceCodeKind.Script);
                var projectInfo = ProjectInfo.Create(
                    ProjectId.CreateNewId(name),
                    VersionStamp.Create(),
                    name,
                    name,
                    LanguageNames.CSharp,
                    compilationOptions: new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, usings: DefaultImports),
                    parseOptions: parseOptions,
                    metadataReferences: references);
                var project = workspace.AddProject(projectInfo);

                var documentInfo = DocumentInfo.Create(
                    DocumentId.CreateNewId(project.Id, name),
                    name + ".csx",
                    sourceCodeKind: SourceCodeKind.Script,
                    loader: TextLoader.From(TextAndVersion.Create(SourceText.From(text ?? string.Empty), VersionStamp.Create())),
                    filePath: Path.Combine(directory, name + ".csx"));
                return workspace.AddDocument(documentInfo).Id;
            }
        }

        private static ImmutableArray<MetadataReference> GetFrameworkReferences()
        {
            var coreLibrary = typeof(object).Assembly.Location;
            var paths = new List<string> { coreLibrary };
            var frameworkDirectory = Path.GetDirectoryName(coreLibrary);
            foreach (var assemblyName in FrameworkAssemblyNames)
            {
                var path = Path.Combine(frameworkDirectory, assemblyName + ".dll");
                if (File.Exists(path))
                {
                    paths.Add(path);
                }
            }
            return paths.Select(p => (MetadataReference)MetadataReference.CreateFromFile(p)).ToImmutableArray();
        }
    }
}
