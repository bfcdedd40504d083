/*
 * Opens a file dialog through the window service, seeded with the base's message, extension,
 * filter and the current Details.FilePath. On OK it stores the returned path in Details and asks
 * the application service to save the details.
 */
using System.Threading;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.Service.Abstract;

namespace DiagnosticGui.ViewModels.Abstract;

public abstract class FileInputNavigationViewModelBase : FileInputGenericNavigationViewModelBase
{
    public IApplicationService ApplicationService { get; }

    protected FileInputNavigationViewModelBase(IApplicationService applicationService,
        IUserMessageService userMessageService,
        IWindowService windowService) : base(userMessageService, windowService)
    {
        ApplicationService = applicationService;
    }

    protected override void OnSelectFile()
    {
        var result = WindowService.SelectFileDialog(Message, Extension, Filter, Details.FilePath);

        if (result.Result == Prism.Services.Dialogs.ButtonResult.OK)
        {
            Details.FilePath = result.Parameters.GetValue<string>("Constants.FilePath");
            // The save is started but not awaited, with a token that is never cancelled.
            ApplicationService.SaveDetailsAsync(new CancellationToken());
        }
    }
}
