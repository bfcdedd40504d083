using System;
using System.Collections.Generic;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Events;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui;
using DiagnosticGui.Service;
using DiagnosticGui.ViewModels;
using Prism.Events;
using Prism.Services.Dialogs;
using Prism.Ioc;
using Prism.Unity;
using Xunit;

namespace Diagnostic.Tests
{
    /// <summary>
    /// The program's start: the access-level rules and the container registration.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void AccessLevelStartsAtUserAndChangesOnLogin()
        {
            var service = new AccessLevelService();
            Assert.Equal(UserInterfaceAccessLevel.USER, service.CurrentAccess);

            service.ChangeAccessLevel(UserInterfaceAccessLevel.FACTORY);

            Assert.Equal(UserInterfaceAccessLevel.FACTORY, service.CurrentAccess);
            Assert.True(service.CurrentAccess > UserInterfaceAccessLevel.ADMIN);
        }

        [Theory]
        [InlineData("", true, new string[0])]
        [InlineData("R;RW;", true, new[] { "R", "RW", "" })]
        [InlineData(" r ; rw ; rw ", true, new[] { "R", "RW", "RW" })]
        [InlineData("R;RW", false, new string[0])]
        [InlineData("R;RW;RW;RW", false, new string[0])]
        [InlineData("W;R;RW", false, new string[0])]
        public void AccessLevelColumnIsBlankOrThreeEntries(string source, bool valid, string[] expected)
        {
            var service = new AccessLevelService();
            string[] levels = null;

            bool result = service.ProcessAccessLevel("flowrate", ref source, ref levels, nameof(StartTests), out List<string> errors);

            Assert.Equal(valid, result);
            Assert.Equal(expected, levels);
            Assert.Equal(valid, errors.Count == 0);
        }

        [Fact]
        public void LoginDialogReturnsTheCredentialsOnOkAndClosesOnlyWhileOpen()
        {
            var events = new EventAggregator();
            var login = new LoginViewModel(events);
            IDialogResult result = null;
            login.RequestClose += r => result = r;

            login.OnDialogOpened(new DialogParameters { { NavParams.Param, false }, { NavParams.UserName, "TECH" } });
            Assert.False(login.IsUserNameVisible);
            Assert.False(login.OkCommand.CanExecute(null));

            login.Password = "secret";
            login.OkCommand.Execute(null);
            Assert.Equal(ButtonResult.OK, result.Result);
            Assert.Equal("TECH", result.Parameters.GetValue<string>(NavParams.UserName));
            Assert.Equal("secret", result.Parameters.GetValue<string>(NavParams.Password));

            // A close request reaches the dialog while it is open, and no longer once it closed.
            result = null;
            events.GetEvent<DialogEvent>().Publish(new DialogEventArgs(WindowAction.Close));
            Assert.Equal(ButtonResult.None, result.Result);

            result = null;
            login.OnDialogClosed();
            events.GetEvent<DialogEvent>().Publish(new DialogEventArgs(WindowAction.Close));
            Assert.Null(result);

            // OK is re-queried whichever field is typed last.
            var relogin = new LoginViewModel(events);
            int requeried = 0;
            relogin.OkCommand.CanExecuteChanged += (s, e) => requeried++;
            relogin.Password = "secret";
            relogin.UserName = "TECH";
            Assert.Equal(2, requeried);
            Assert.True(relogin.OkCommand.CanExecute(null));
        }

        [Fact]
        public void RegisteredServicesResolveAsSingletons()
        {
            var container = new UnityContainerExtension();
            AppRegistration.RegisterServices(container);

            var accessLevel = container.Resolve<IAccessLevelService>();
            Assert.Same(accessLevel, container.Resolve<IAccessLevelService>());
            Assert.Same(container.Resolve<IDemandLoaderServices>(), container.Resolve<IDemandLoaderServices>());
            Assert.Same(container.Resolve<IDataManager>(), container.Resolve<IDataManager>());
            Assert.NotNull(container.Resolve<ILoaderServices>());
        }
    }
}
