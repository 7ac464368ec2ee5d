/*
 * Scrolls a row of plan cards sideways with left and right buttons by moving the left margin of
 * contentControlPlans, and shows a left, centre or right bar image for the position. On activation
 * the ViewModel is bound to DataContext. A true IsVerticalScrollPositiontobeReset scrolls the
 * viewer back to the top. Loaded caches the plan count that the click handler's step arithmetic
 * depends on.
 */
using DynamicData;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

using Welletec.Cloud.UI.ViewModels;
using ReactiveUI;
using Microsoft.Xaml.Behaviors;


namespace Welletec.Cloud.UI.Views;

/// <summary>
/// PlanSelectionView.xaml 的交互逻辑
/// </summary>
public partial class PlanSelectionView : UserControl, IViewFor<PlanSelectionViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
    DependencyProperty.Register("ViewModel", typeof(PlanSelectionViewModel), typeof(PlanSelectionView));

    public PlanSelectionViewModel ViewModel
    {
        get => (PlanSelectionViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (PlanSelectionViewModel)value;
    }

    /// <summary>
    /// X is the pixel offset applied as a negative left margin; movement is right steps minus left
    /// steps.
    /// </summary>
    int X;
    int movement;
    int storagePlansCount;

    public PlanSelectionView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            this.WhenAnyValue(x => x.ViewModel)
            .BindTo(this, x => x.DataContext)
            .DisposeWith(disposables);

            // Only a change to true fires; clearing the flag afterwards lets the next true fire
            // again.
            this.WhenAnyValue(v => v.ViewModel.IsVerticalScrollPositiontobeReset)
                .DistinctUntilChanged()
                .Where(v => v)
                .Subscribe(v =>
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        scrollVwr.ScrollToVerticalOffset(0.0);
                        ViewModel.IsVerticalScrollPositiontobeReset = false;
                    });
                })
            .DisposeWith(disposables);
        });
    }
    /// <summary>
    /// This loaded event Initializes the ViewModel and bind visibilty based on storage plan available.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // DataContext must already be a PlanSelectionViewModel, since its StoragePlans count is
        // read at once.
        this.ViewModel = (PlanSelectionViewModel)this.DataContext;
        storagePlansCount = this.ViewModel.StoragePlans.Count;

        btnLeftNavigation.Visibility = Visibility.Collapsed;
        // With three or fewer plans no right button is offered; Hidden keeps the bar's layout
        // space, unlike Collapsed.
        btnRightNavigation.Visibility = (storagePlansCount < 4) ? Visibility.Collapsed : Visibility.Visible;
        imgLeftBar.Visibility = (storagePlansCount < 4) ? Visibility.Hidden : Visibility.Visible;

    }

    /// <summary>
    /// Button click event to navigate left and right for "what's available for you" section
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnLeftRightNavigation_Click(object sender, RoutedEventArgs e)
    {
        int totalPlansCount = storagePlansCount;
        // cardorRight is the number of right steps: plans minus 3, or 3 when there are three or
        // fewer, e.g. 5 plans give 2.
        int cardorRight = (storagePlansCount - 3 > 0) ? totalPlansCount - 3 : 3;
        int Increment = 250;
        if (((Button)sender).Name == "btnLeftNavigation")
        {
            movement -= 1;
            X -= Increment;
            // A left step removes 250 px, clamped at 0.
            X = (X < 0) ? 0 : X;
        }
        else
        {
            movement += 1;
            X += Increment;
            // The last right step moves 50 px less. With 5 plans, X goes 250, then 450. Two left
            // steps give 200, then 0 after clamping.
            if (movement == cardorRight)
                X -= 50;
        }

        contentControlPlans.Margin = new Thickness(-(X), 0, 0, 0);

        // The left button appears only once X exceeds 20. The right button hides when movement
        // reaches cardorRight.
        btnLeftNavigation.Visibility = (X <= 20) ? Visibility.Collapsed : Visibility.Visible;
        btnRightNavigation.Visibility = ((cardorRight - movement) <= 0) ? Visibility.Collapsed : Visibility.Visible;

        // The left bar shows at the start and the right bar when the last three plans are in view
        // (3 + movement equals the total). The centre bar shows otherwise.
        if (movement == 0)
        {
            imgLeftBar.Visibility = Visibility.Visible;
            imgCenterBar.Visibility = Visibility.Collapsed;
            imgRighttBar.Visibility = Visibility.Collapsed;
        }
        else if (3 + movement == totalPlansCount)
        {
            imgRighttBar.Visibility = Visibility.Visible;
            imgLeftBar.Visibility = Visibility.Collapsed;
            imgCenterBar.Visibility = Visibility.Collapsed;
        }
        else
        {
            imgCenterBar.Visibility = Visibility.Visible;
            imgLeftBar.Visibility = Visibility.Collapsed;
            imgRighttBar.Visibility = Visibility.Collapsed;
        }
    }
}
