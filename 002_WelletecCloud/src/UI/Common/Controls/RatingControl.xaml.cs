/*
 * Renders a row of toggle buttons as a rating and keeps their checked states in step with an
 * integer rating. Setting RatingMaxValue rebuilds the list of items 1..max that RatingCollection
 * shows. Setting RatingValue, from code or from a button click, goes through RatingValueChanged,
 * which either fills in buttons or clears the ones above the rating. IsChecked carries the clicked
 * button's state into that callback, and IsRatingProvided records that the first display has
 * already happened.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Welletec.Cloud.UI.Common.Controls
{
    /// <summary>
    /// Interaction logic for RatingControl.xaml
    /// </summary>
    public partial class RatingControl

    {
        /// <summary>
        /// RatinValue is a DependencyProperty that represents the rating value.
        /// </summary>
        public static readonly DependencyProperty RatingValueProperty = DependencyProperty.Register(
            "RatingValue",
            typeof(int),
            typeof(RatingControl),
            new PropertyMetadata(0, RatingValueChanged)
        );

        /// <summary>
        /// Shares RatingValueChanged with RatingValue, and the callback tells the two apart by
        /// property name.
        /// </summary>
        public static readonly DependencyProperty RatingMaxValueProperty = DependencyProperty.Register(
            "RatingMaxValue",
            typeof(int),
            typeof(RatingControl),
            new PropertyMetadata(0, RatingValueChanged)
        );

        /// <summary>
        /// Negative values assigned through this wrapper are stored as 0.
        /// </summary>
        public int RatingValue
        {
            get => (int)GetValue(RatingValueProperty);
            set
            {
                if (value < 0)
                {
                    SetValue(RatingValueProperty, 0);
                }
                else
                {
                    SetValue(RatingValueProperty, value);
                }
            }
        }

        public int RatingMaxValue
        {
            get => (int)GetValue(RatingMaxValueProperty);
            set
            {
                if (value < 0)
                {
                    SetValue(RatingMaxValueProperty, 0);
                }
                else
                {
                    SetValue(RatingMaxValueProperty, value);
                }
            }
        }

        public static readonly DependencyProperty RatingHeightProperty = DependencyProperty.Register(
           "RatingHeight",
           typeof(int),
           typeof(RatingControl),
           new PropertyMetadata(32, RatingHeightChanged)
       );

        /// <summary>
        /// RatinHeight is a DependencyProperty that represents the height and width of the rating control.
        /// </summary>
        public int RatingHeight
        {
            get => (int)GetValue(RatingHeightProperty);
            set
            {
                // Zero falls back to the default of 32; any other value, including a negative one,
                // is stored as given.
                if (value == 0)
                {
                    SetValue(RatingHeightProperty, 32);
                }
                else
                {
                    SetValue(RatingHeightProperty, value);
                }
            }
        }

        /// <summary>
        /// Holds the state of the last clicked toggle, read before the click handler forces the
        /// first button on; GetCurrentState uses it to choose between filling and clearing.
        /// </summary>
        public bool IsChecked
        {
            get;
            set;
        }

        /// <summary>
        /// Stays false until ShowCurrentRating or DeSelectCurrentRating first runs, so only the
        /// first positive rating fills buttons without looking at IsChecked.
        /// </summary>
        public bool IsRatingProvided
        {
            get;
            set;
        }

        public RatingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event to handle the rating height changed event.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">The event args</param>
        private static void RatingHeightChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// WPF calls this only when the stored value actually changes, so clicking the button that
        /// matches the current rating raises nothing. A new maximum rebuilds the buttons, a rating
        /// of 0 unchecks every button, and any other value goes to GetCurrentState.
        /// </summary>
        private static void RatingValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not RatingControl ctrl)
            {
                return;
            }
            var value = (int)e.NewValue;

            if (e.Property.Name == nameof(RatingMaxValue))
            {
                ctrl.CreateToggleButton();
            }
            else if (e.Property.Name == nameof(RatingValue) && value == 0)
            {
                ctrl.DeSelectCurrentRating(value);
            }
            else
            {
                ctrl.GetCurrentState(value);
            }
        }

        private void CreateToggleButton()
        {
            var items = new System.Collections.Generic.List<int>();
            // A maximum of 5 gives the items 1,2,3,4,5, and a maximum of 0 gives an empty list and
            // no buttons.
            items.AddRange(Enumerable.Range(1, RatingMaxValue));

            RatingCollection.ItemsSource = items;
        }

        private void GetCurrentState(int ratingValue)
        {
            // With no buttons there is nothing to update.
            if (RatingMaxValue == 0)
            {
                return;
            }

            // On first display, a rating set before any click fills buttons 1..rating.
            if (IsRatingProvided == false && ratingValue > 0)
            {
                ShowCurrentRating();
            }
            else if (IsChecked)
            {
                ShowCurrentRating();
            }
            else
            {
                // For example, with 5 buttons and a rating of 3, clicking button 2 unchecks it, so
                // IsChecked is false and RatingValue becomes 2; this unchecks indexes 2 to 4 and
                // rechecks index 1, leaving two buttons on.
                DeSelectCurrentRating(ratingValue);
            }
        }


        private void RatingButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            var toggleButton = sender as ToggleButton;
            IsChecked = toggleButton.IsChecked.GetValueOrDefault();
            // The button Tag must hold an integer string, and that integer becomes the new rating.
            var value = int.Parse(toggleButton.Tag.ToString());
            // The first button is kept checked after a click, while IsChecked above still holds
            // the state that the click produced.
            if (value == 1)
            {
                toggleButton.IsChecked = true;
            }
            RatingValue = value;
        }

        private void ShowCurrentRating()
        {
            // Checks the buttons at indexes 0..RatingValue-1 and leaves the higher ones as they
            // are.
            for (var i = 0; i < RatingValue; i++)
            {
                var currentToggle = GetCurrentButton(i);
                if (currentToggle != null)
                {
                    currentToggle.IsChecked = true;
                }
            }
            IsRatingProvided = true;
        }

        private void DeSelectCurrentRating(int ratingValue)
        {
            var isDeSelect = false;
            // Starting at index ratingValue, unchecks every button above the rating; with
            // ratingValue 0 this clears them all.
            for (var i = ratingValue; i < RatingCollection.Items.Count; i++)
            {
                var currentToggle = GetCurrentButton(i);
                if (currentToggle != null)
                {
                    currentToggle.IsChecked = false;
                }
                isDeSelect = true;
            }
            // Rechecks the button for the rating itself, which the click that lowered the rating
            // has just unchecked.
            if (isDeSelect && ratingValue > 0)
            {
                var currentToggle = GetCurrentButton(ratingValue - 1);
                if (currentToggle != null)
                {
                    currentToggle.IsChecked = true;
                }
            }
            IsRatingProvided = true;
        }

        private ToggleButton GetCurrentButton(int i)
        {
            // Containers exist only once the items control has generated them, so this returns
            // null before then and the callers skip that index. The ToggleButton is found by the
            // name btnRating inside the item template.
            var container = (ContentPresenter)RatingCollection.ItemContainerGenerator.ContainerFromItem(RatingCollection.Items[i]);
            if (container == null)
            {
                return null;
            }
            return container.ContentTemplate.FindName("btnRating", container) as ToggleButton;
        }
    }

}
