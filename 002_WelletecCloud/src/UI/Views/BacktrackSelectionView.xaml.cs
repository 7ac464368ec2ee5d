/*
 * Draws the backtrack activity graph. When the view model reports that backtrack is available, it
 * builds one helper item per day from the view model's day data and graph geometry. It gives that
 * same list to the graph, worm and activity item controls. Because the three controls share the
 * list, an index in one names the same day in the others. The hover handlers rely on this to shade
 * the matching graph border.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ReactiveUI;
using Welletec.Cloud.UI.Helpers;
using Welletec.Cloud.UI.ViewModels;
using Point = Welletec.Cloud.UI.ViewModels.Point;

namespace Welletec.Cloud.UI.Views;

/// <summary>
///     Interaction logic for BacktrackSelectionView.xaml
/// </summary>
public partial class BacktrackSelectionView : UserControl, IViewFor<BacktrackSelectionViewModel>
{
	/// <summary>
	/// Backs ViewModel so that ReactiveUI can observe it through WhenAnyValue.
	/// </summary>
	public static readonly DependencyProperty ViewModelProperty =
		DependencyProperty.Register(nameof(ViewModel), typeof(BacktrackSelectionViewModel), typeof(BacktrackSelectionView));

	private readonly VisualChildrenHelper visualChildrenHelper = new();
	private int _numberOfDays;
	/// <summary>
	/// Per-day items shared by all three item controls; each LoadGraph call replaces the list
	/// rather than clearing it.
	/// </summary>
	private List<BacktrackSelectionViewHelper> _items;
	/// <summary>
	/// Index of the last hovered activity row, kept so that MouseLeave clears the same border.
	/// </summary>
	private int _selectedIndex;
	private BacktrackSelectionViewHelper? _graphViewData;
	private IEnumerable<Border>? borders;

	public BacktrackSelectionView()
	{
		InitializeComponent();

		_items = [];
		this.WhenActivated(disposables =>
		{
			// Keeps DataContext in step with ViewModel so the XAML bindings see the same object.
			this.WhenAnyValue(x => x.ViewModel)
				.BindTo(this, x => x.DataContext)
				.DisposeWith(disposables);

			// Fires only when availability turns true, and queues LoadGraph on the UI thread.
			this.WhenAnyValue(v => v.ViewModel.IsBacktrackAvailable)
				.DistinctUntilChanged()
				.Where(v => v)
				.Subscribe(v => { Dispatcher.InvokeAsync(() => { LoadGraph(); }); })
				.DisposeWith(disposables);
		});
	}

	public BacktrackSelectionViewModel? ViewModel
	{
		get => (BacktrackSelectionViewModel)GetValue(ViewModelProperty);
		set => SetValue(ViewModelProperty, value);
	}

	object? IViewFor.ViewModel
	{
		get => ViewModel;
		set => ViewModel = (BacktrackSelectionViewModel?)value;
	}

	private void BacktrackSelectionView_Loaded(object sender, RoutedEventArgs e) => ViewModel = (BacktrackSelectionViewModel)DataContext;

	private void ListViewItem_MouseMove(object sender, MouseEventArgs e)
	{
		activityView.ReleaseMouseCapture();
		// The row's index in activityView also indexes graphView items and the Activityborder
		// borders, because all of them use the same item list.
		_selectedIndex = activityView.Items.IndexOf(((FrameworkElement)sender).DataContext);
		borders = visualChildrenHelper.FindVisualChildren<Border>(graphView).Where(x => x.Name == "Activityborder");
		// Clearing first means a day that is not activity-required ends with a white border and an
		// arrow cursor.
		ClearSelection(_selectedIndex, borders);
		Highlight(_selectedIndex, borders);
	}

	private void ListViewItem_MouseLeave(object sender, MouseEventArgs e)
	{
		ClearSelection(_selectedIndex, borders);
	}

	private void Highlight(int selectedIndex, IEnumerable<Border> borders)
	{
		_graphViewData = (BacktrackSelectionViewHelper)graphView.Items[selectedIndex];

		if (_graphViewData.IsActivityRequired)
		{
			activityView.Cursor = Cursors.Hand;
			borders.ElementAt(selectedIndex).Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F6F6F6"));
		}
	}

	private void ClearSelection(int selectedIndex, IEnumerable<Border> borders)
	{
		borders.ElementAt(selectedIndex).Background = Brushes.White;
		activityView.Cursor = Cursors.Arrow;
	}

	private void LoadGraph()
	{
		_items = [];
		_numberOfDays = ViewModel.TotalBackTrackDays();
		ViewModel.Graph.CreateNewStartPoint();
		bool isActivityRequired, isLessthanUnavailableDays, isHighActivity;
		float XPathThickness;
		// Example: 30 total days with 5 unavailable gives 25 showing days.
		int numberOfShowingDays = _numberOfDays - ViewModel.UnavailableDays;
		for (int i = 0; i < _numberOfDays; i++)
		{
			DayPoint daypoint = ViewModel.TrackDataFor30Days[i];
			Point pointB = ViewModel.Graph.GetNewEndPoint(i);
			Point pointZ = ViewModel.Graph.GetMidPoint(pointB);
			Point newSrtPointX = ViewModel.Graph.GetMidToEndPoint(pointZ, i);

			string? point = $"{daypoint.Count} modification";

			if (daypoint.Count != 1)
			{
				point = $"{daypoint.Count} modifications";
			}

			XPathThickness = ViewModel.Graph.AverageLineYPoint;
			// True when i >= UnavailableDays. With 30 days and 5 unavailable, i = 4 gives 26 <= 25
			// (false) and i = 5 gives 25 <= 25 (true).
			isActivityRequired = isLessthanUnavailableDays = _numberOfDays - i <= numberOfShowingDays;
			isHighActivity = ViewModel.Graph.IsHighActivity(i);

			Point fromPoint = new(0, 0);
			Point toPoint = new(0, 0);

			// The last day has no following day, so its worm segment stays at (0, 0).
			if (i + 1 < _numberOfDays)
			{
				fromPoint = ViewModel.Graph.WormStartPoint(i);
				toPoint = ViewModel.Graph.WormEndPoint(i);
			}

			// Y values are subtracted from BarHeight because WPF's y axis grows downward. Two
			// margins sit 6 and 26 units above the mid point, and one sits at the average line.
			_items.Add(new BacktrackSelectionViewHelper(
				daypoint.Date.ToString("MMM dd, yyyy"),
				point ?? "",
				new PointCollection([new((double)fromPoint.X, ViewModel.Graph.BarHeight - (double)fromPoint.Y), new((double)toPoint.X, ViewModel.Graph.BarHeight - (double)toPoint.Y)]),
				new(0, ViewModel.Graph.BarHeight - pointZ.Y - 6, 0, 0),
				new(0, ViewModel.Graph.BarHeight - XPathThickness, 0, 0),
				isActivityRequired,
				daypoint.Date.ToString("MMM dd"),
				daypoint,
				isHighActivity,
				new(0, ViewModel.Graph.BarHeight - pointZ.Y - 26, 0, 0),
				isLessthanUnavailableDays));
			// Passes this day's mid-to-end point on as the start point for the next day.
			ViewModel.Graph.CreateNewStartPoint(newSrtPointX);
		}

		// Turns off the worm segment of the last activity-required day.
		int index = _items.FindLastIndex(x => x.IsActivityRequired);
		_items[index].IsWormGraphRequired = false;

		graphView.ItemsSource = _items;
		wormView.ItemsSource = _items;
		activityView.ItemsSource = _items;
	}
}
