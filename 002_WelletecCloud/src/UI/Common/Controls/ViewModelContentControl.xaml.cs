/*
 * Shows the view that matches whatever object is placed in ViewModel, found through ReactiveUI
 * view location. The constructor pairs the latest ViewModel with the latest contract. While the
 * control is activated, each pair becomes Content: an EmptyView for null, otherwise the located
 * view with its ViewModel assigned. The locator is the ViewLocator property when set, otherwise
 * ReactiveUI's current one.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Welletec.Cloud.UI.Views.Toolbar;
using Splat;

namespace Welletec.Cloud.UI.Common.Controls;

public class ViewModelContentControl : ContentControl, IViewFor, IActivatableView, IEnableLogger
{
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel),
        typeof(object),
        typeof(ViewModelContentControl),
        new PropertyMetadata(null, somethingChanged));

    public static readonly DependencyProperty ViewContractObservableProperty = DependencyProperty.Register(
        "ViewContractObservable", 
        typeof(IObservable<string>), 
        typeof(ViewModelContentControl),
        new PropertyMetadata(Observable.Return(null as string)));

    public object ViewModel
    {
        get { return GetValue(ViewModelProperty); }
        set { SetValue(ViewModelProperty, value); }
    }

    public IObservable<string> ViewContractObservable
    {
        get { return (IObservable<string>)GetValue(ViewContractObservableProperty); }
        set { SetValue(ViewContractObservableProperty, value); }
    }

    public IViewLocator ViewLocator { get; set; }

    private readonly Subject<Unit> _updateViewModel = new();

    public ViewModelContentControl()
    {
        var vms = this.WhenAnyValue(x => x.ViewModel);
        var contracts = this.WhenAnyObservable(x => x.ViewContractObservable);
        var vmAndContract = vms.CombineLatest(contracts, (vm, contract) => new { ViewModel = vm, Contract = contract });

        Func<string> platformGetter = () => { return null; };
        // Replaces the contract stream with one driven by SizeChanged. Its getter always returns
        // null, and StartWith plus DistinctUntilChanged make it emit that null exactly once, which
        // CombineLatest needs before it produces any pair.
        ViewContractObservable = Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(x => this.SizeChanged += x, x => this.SizeChanged -= x)
                                  .Select(_ => platformGetter())
                                  .StartWith(platformGetter())
                                  .DistinctUntilChanged();

        // Disposal is handed to WhenActivated, so the subscription ends on deactivation and is
        // made again on the next activation.
        this.WhenActivated(d => d(vmAndContract.Subscribe(x =>
        {
            if (x.ViewModel == null)
            {
                Content = (new EmptyView());
                return;
            }

            var viewLocator = ViewLocator ?? ReactiveUI.ViewLocator.Current;

            // Falls back to the view registered without a contract; when neither lookup finds a
            // view, the subscription throws.
            var view = viewLocator.ResolveView(x.ViewModel, x.Contract) ??
                            viewLocator.ResolveView(x.ViewModel, null);

            if (view == null)  {
                throw new Exception($"Couldn't find view for '{x.ViewModel}'.");
            }

            view.ViewModel = x.ViewModel;
            Content = (view);
        })));
    }

    private static void somethingChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
        ((ViewModelContentControl)dependencyObject)._updateViewModel.OnNext(Unit.Default);
    }
}
