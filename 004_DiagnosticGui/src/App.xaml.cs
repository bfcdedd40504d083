using System.Windows;

namespace DiagnosticGui
{
    /// <summary>
    /// The program's start.
    /// </summary>
    public partial class App : Application
    {
    }
}
