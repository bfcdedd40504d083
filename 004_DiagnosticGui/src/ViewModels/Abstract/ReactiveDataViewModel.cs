/*
 * Mirrors a data provider's DynamicData source into the read-only Values collection, with changes
 * delivered on ReactiveUI's main-thread scheduler, and exposes a notifying IsVisible flag. The
 * subscription lives in a CompositeDisposable that Dispose releases; DisposeMany disposes items as
 * they leave the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using DynamicData;
using Diagnostic.Common.Services.Abstract;
using ReactiveUI;

namespace DiagnosticGui.ViewModels.Abstract;

public abstract class ReactiveDataViewModel<TData> : ReactiveViewModelBase, IDisposable
{
    private bool isVisible;
    private ReadOnlyObservableCollection<TData> data;
    private readonly CompositeDisposable disposable;
    protected readonly IDataProvider<TData> DataProvider;

    public bool IsVisible
    {
        get => isVisible;
        set => this.RaiseAndSetIfChanged(ref isVisible, value);
    }

    public ReadOnlyObservableCollection<TData> Values => data;

    protected ReactiveDataViewModel(IDataProvider<TData> dataProvider)
    {
        DataProvider = dataProvider;
        disposable = new CompositeDisposable();

        // Bind assigns data during this call, so Values is set once construction ends.
        dataProvider.Source().Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(out data)
            .DisposeMany()
            .Subscribe()
            .DisposeWith(disposable);
    }

    public void Dispose()
    {
        disposable.Dispose();
    }
}
