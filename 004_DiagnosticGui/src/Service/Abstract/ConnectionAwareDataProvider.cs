/*
 * Adds connection awareness to a data provider. On construction it resolves the application
 * service, treats it as a notifier of application states and subscribes itself. When notified of
 * DISCONNECTED, it cancels the base class's CancellationTokenSource, if one is set, so a running
 * load stops. The finalizer removes the subscription.
 */
using DiagnosticGui.Constants;
using DiagnosticGui.ViewModels;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Services.Abstract;
using Prism.Ioc;
using Prism.Unity;

namespace DiagnosticGui.Service.Abstract
{
   public abstract class ConnectionAwareDataProvider<TData> : DataProviderBase<TData>, INotified<ApplicationStates>
   {
      protected readonly IObserverNotifier<ApplicationStates> ApplicationStateNotifier;

      protected ConnectionAwareDataProvider(IDataService dataService, IContainerProvider container) : base(dataService, container)
      {
         // The resolved application service must also implement
         // IObserverNotifier<ApplicationStates>, or this cast throws InvalidCastException.
         this.ApplicationStateNotifier = (IObserverNotifier<ApplicationStates>)container.Resolve<IApplicationService>();
         this.ApplicationStateNotifier.Subscribe(this);
      }

      ~ConnectionAwareDataProvider()
      {
         this.ApplicationStateNotifier.Unsubscribe(this);
      }

      public void Update(ApplicationStates state)
      {
         // Only DISCONNECTED has an effect; every other state leaves a running load alone.
         switch (state)
         {
            case ApplicationStates.DISCONNECTED:
               this.CancellationTokenSource?.Cancel();
               break;
            default:
               break;
         }
      }
   }
}
