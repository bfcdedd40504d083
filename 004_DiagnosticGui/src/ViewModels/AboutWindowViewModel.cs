/*
 * Backs an about dialog. The assembly version is read at construction. Each time the dialog opens,
 * the company, website, phone and address are read from appSettings, and the change log text is
 * read from Resources/ChangeLog.md beside the executing assembly. The OK command closes the dialog
 * with an OK result. The website command opens the configured address through the shell on a
 * background task.
 */
using DiagnosticGui.Constants;
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.ViewModels.Abstract;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DiagnosticGui.ViewModels
{
   public class AboutWindowViewModel : DialogViewModelBase
   {
      #region Fields

      string company;
      string website;
      string phone;
      string address;
      string version;
      string changeLog;
      #endregion Fields

      #region Properties

      public string Company
      {
         get => this.company;
         set => this.SetProperty(ref this.company, value);
      }

      public string Website
      {
         get => this.website;
         set => this.SetProperty(ref this.website, value);
      }

      public string Phone
      {
         get => this.phone;
         set => this.SetProperty(ref this.phone, value);
      }

      public string Address
      {
         get => this.address;
         set => this.SetProperty(ref this.address, value);
      }

      public string Version
      {
         get => this.version;
         set => this.SetProperty(ref this.version, value);
      }
      public string ChangeLog
      {
         get => this.changeLog;
         set => this.SetProperty(ref this.changeLog, value);
      }

      public ICommand WebsiteCommand { get; }

      public ICommand OkCommand { get; }

      #endregion Properties

      public AboutWindowViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
      {
         this.OkCommand = new DelegateCommand(this.OnOk);
         this.WebsiteCommand = new AsyncCommand(this.OnWebsite);
         // This is the version of the executing assembly itself, from its AssemblyName.
         this.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
      }

      public override void OnDialogOpened(IDialogParameters parameters)
      {
         base.OnDialogOpened(parameters);

         // AppSettings returns null for a missing key, so an absent setting leaves that property
         // null.
         this.Company = ConfigurationManager.AppSettings["Company"];
         this.Website = ConfigurationManager.AppSettings["Website"];
         this.Phone = ConfigurationManager.AppSettings["Phone"];
         this.Address = ConfigurationManager.AppSettings["Address"];

         // The path is resolved from the assembly's location rather than the working directory, so
         // it holds however the program is started.
         var filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "ChangeLog.md");
         // The file must exist; ReadAllText throws when it is absent, and the exception leaves
         // OnDialogOpened.
         this.ChangeLog = File.ReadAllText(filePath);
      }

      #region Command Methods

      private void OnOk()
      {
         this.RaiseRequestClose(new DialogResult(ButtonResult.OK));
      }

      private Task OnWebsite()
      {
         // The launch runs on a pool thread, so the dialog stays responsive while the shell starts
         // the handler.
         return Task.Factory.StartNew(() =>
         {
            // UseShellExecute lets the operating system open the address with its default handler
            // instead of treating it as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(this.Website) { UseShellExecute = true });
         });
      }

      #endregion Command Methods
   }
}
