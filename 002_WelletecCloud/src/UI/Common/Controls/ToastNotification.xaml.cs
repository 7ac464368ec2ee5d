/*
 * Shows a dismissable toast whose look, text, optional action button and close icon are driven by
 * dependency properties. Changes to the type, title, description, visibility and close-button
 * properties all go through Refresh, which lets SetToastMessage update the part that matches the
 * changed property and then recomputes the description and close-icon visibility. The button
 * properties go through SetCommand, and the centring flag goes through AllignCloseButtonCommand.
 * Showing the toast turns on the slide-in attached property and starts a five-second timer.
 * HideToastNotification, reached from the timer, the close icon or setting ShowToastNotification
 * to false, turns the slide off, clears the flag and stops the timer.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Data;
using Welletec.Cloud.UI.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Welletec.Cloud.UI.Common.Controls
{
    /// <summary>
    /// Interaction logic for ToastNotification.xaml
    /// </summary>
    public partial class ToastNotification
    {
        /// <summary>
        /// ToastMessageType is a DependencyProperty that sets the icon shows along with the notification message.
        /// </summary>
        public static readonly DependencyProperty ToastMessageTypeProperty = DependencyProperty.Register(
            "ToastMessageType",
            typeof(ToastNotificationType),
            typeof(ToastNotification),
            new PropertyMetadata(Refresh)
        );

        /// <summary>
        /// The dependency property is registered as ToastNotificationType, so only enum values are
        /// stored; this wrapper reads and writes them by their names.
        /// </summary>
        public string ToastMessageType
        {
            get => GetValue(ToastMessageTypeProperty)?.ToString();
            // Enum.Parse throws for a null or unknown name, so only names of ToastNotificationType
            // members are accepted.
            set => SetValue(ToastMessageTypeProperty, Enum.Parse(typeof(ToastNotificationType), value));
        }

        /// <summary>
        /// ToastMessageTitle is a DependencyProperty that sets the notification message title.
        /// </summary>
        public static readonly DependencyProperty ToastMessageTitleProperty = DependencyProperty.Register(
            "ToastMessageTitle",
            typeof(string),
            typeof(ToastNotification),
            new PropertyMetadata("", Refresh)
        );

        public string ToastMessageTitle
        {
            get => (string)GetValue(ToastMessageTitleProperty);
            set => SetValue(ToastMessageTitleProperty, value);
        }

        /// <summary>
        /// ToastMessageDesc is a DependencyProperty that sets the notification message value.
        /// </summary>
        public static readonly DependencyProperty ToastMessageDescProperty = DependencyProperty.Register(
            "ToastMessageDesc",
            typeof(string),
            typeof(ToastNotification),
            new PropertyMetadata("", Refresh)
        );

        public string ToastMessageDesc
        {
            get => (string)GetValue(ToastMessageDescProperty);
            set => SetValue(ToastMessageDescProperty, value);
        }

        /// <summary>
        /// ShowToastNotification is a DependencyProperty that shows or hides the toast.
        /// </summary>
        public static readonly DependencyProperty ShowToastNotificationProperty = DependencyProperty.Register(
            "ShowToastNotification",
            typeof(bool),
            typeof(ToastNotification),
            new PropertyMetadata(false, Refresh)
        );

        /// <summary>
        /// Setting this true shows the toast and starts auto-close. The control sets it back to
        /// false when it hides, so setting true again shows the toast anew.
        /// </summary>
        public bool ShowToastNotification
        {
            get => (bool)GetValue(ShowToastNotificationProperty);
            set => SetValue(ShowToastNotificationProperty, value);
        }

        /// <summary>
        /// ShowToastCloseButton is a DependencyProperty that sets the close button visibility for the toast.
        /// </summary>
        public static readonly DependencyProperty ShowToastCloseButtonProperty = DependencyProperty.Register(
            "ShowToastCloseButton",
            typeof(bool),
            typeof(ToastNotification),
            new PropertyMetadata(true, Refresh)
        );

        public bool ShowToastCloseButton
        {
            get => (bool)GetValue(ShowToastCloseButtonProperty);
            set => SetValue(ShowToastCloseButtonProperty, value);
        }

        /// <summary>
        /// ButtonCommand is a DependencyProperty that helps to set command to notification button.
        /// </summary>
        public static readonly DependencyProperty ButtonCommandProperty = DependencyProperty.Register(
            "ButtonCommand",
            typeof(ICommand),
            typeof(ToastNotification),
            new PropertyMetadata(null, SetCommand)
        );

        /// <summary>
        /// Bound to whichever button SetCommand shows; changing it runs the button setup again.
        /// </summary>
        public ICommand ButtonCommand
        {
            get => (ICommand)GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }

        /// <summary>
        /// ShowButton takes precedence over ShowVerticalButton when both are true.
        /// </summary>
        public static readonly DependencyProperty ShowButtonProperty = DependencyProperty.Register(
            "ShowButton",
            typeof(bool),
            typeof(ToastNotification),
            new PropertyMetadata(false, SetCommand)
       );

        public bool ShowButton
        {
            get => (bool)GetValue(ShowButtonProperty);
            set => SetValue(ShowButtonProperty, value);
        }

        public static readonly DependencyProperty ShowVerticalButtonProperty = DependencyProperty.Register(
            "ShowVerticalButton",
            typeof(bool),
            typeof(ToastNotification),
            new PropertyMetadata(false, SetCommand)
       );

        public bool ShowVerticalButton
        {
            get => (bool)GetValue(ShowVerticalButtonProperty);
            set => SetValue(ShowVerticalButtonProperty, value);
        }

        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register(
            "ButtonContent",
            typeof(string),
            typeof(ToastNotification),
            new PropertyMetadata("", SetCommand)
        );

        public string ButtonContent
        {
            get => (string)GetValue(ButtonContentProperty);
            set => SetValue(ButtonContentProperty, value);
        }

        /// <summary>
        /// Only a change to true has an effect; see AllignCloseButtonCommand.
        /// </summary>
        public static readonly DependencyProperty IsAllignCloseButtonCenterPropertyProperty = DependencyProperty.Register(
            "IsAllignCloseButtonCenter",
            typeof(bool),
            typeof(ToastNotification),
            new PropertyMetadata(false, AllignCloseButtonCommand)
        );

        public bool IsAllignCloseButtonCenter
        {
            get => (bool)GetValue(IsAllignCloseButtonCenterPropertyProperty);
            set => SetValue(IsAllignCloseButtonCenterPropertyProperty, value);
        }

        /// <summary>
        /// One timer per control, reused every time the toast is shown.
        /// </summary>
        private DispatcherTimer timerToAutoCloseToastNotification = new();

        /// <summary>
        /// A bare element outside the visual tree, used only for FindResource, so brush lookups
        /// resolve against application resources rather than this control's own.
        /// </summary>
        private FrameworkElement FrameElem = new();

        #region Ctor
        /// <summary>
        /// Constructor
        /// </summary>
        public ToastNotification()
        {
            InitializeComponent();
            // Starts with the slide-in attached property on, before ShowToastNotification is ever
            // set.
            SetValue(BaseAttachedProperty<AnimateSlideInFromBottomProperty, bool>.ValueProperty, true);
        }
        #endregion

        /// <summary>
        /// Each property change updates only the matching part through SetToastMessage. The
        /// description and close-icon visibility are recomputed every time so they follow the
        /// current values whichever property changed.
        /// </summary>
        private static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ToastNotification ctrl)
            {
                return;
            }

            ctrl.SetToastMessage(e);
            if (string.IsNullOrWhiteSpace(ctrl.ToastMessageDesc))
            {
                ctrl.ToastMessageDescTextblock.Visibility = Visibility.Collapsed;
            }
            else
            {
                ctrl.ToastMessageDescTextblock.Visibility = Visibility.Visible;
            }
            // Applied on every refresh, so after any change the close icon follows
            // ShowToastCloseButton.
            ctrl.ToastCloseImage.Visibility = ctrl.ShowToastCloseButton ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SetToastMessage(DependencyPropertyChangedEventArgs e)
        {
            // A null new value, such as a title set to null, leaves the current display unchanged.
            if (e.NewValue == null)
            {
                return;
            }
            switch (e.Property.Name)
            {
                case nameof(ToastMessageType):
                    // Several type names map to the same look; each branch sets black text, a type
                    // icon, the close icon and a background brush.
                    if (e.NewValue is ToastNotificationType type)
                    {
                        switch (type)
                        {
                            case ToastNotificationType.ORG_POLICY_ENROLL_NOTIFICATION:
                            case ToastNotificationType.SUCCESS_NOTIFICATION:
                            case ToastNotificationType.Success:
                                // The chained assignment gives the title and description the same
                                // BlackColor brush, and a missing resource key makes FindResource
                                // throw.
                                ToastMessageTitleTextblock.Foreground = ToastMessageDescTextblock.Foreground = FrameElem.FindResource("BlackColor") as SolidColorBrush;
                                // Image paths come from localized strings and are resolved as
                                // relative URIs.
                                ToastTypeImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Strings.SettingsUserMgmtToastEnrollCheckImageSource, UriKind.Relative));
                                ToastCloseImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Strings.SettingsUserMgmtToastRemoveCloseImageSource, UriKind.Relative));
                                ToastBorder.Background = FrameElem.FindResource("LightGreen") as SolidColorBrush;
                                break;
                            case ToastNotificationType.ORG_POLICY_REMOVE_NOTIFICATION:
                            case ToastNotificationType.Info:
                                ToastMessageTitleTextblock.Foreground = ToastMessageDescTextblock.Foreground = FrameElem.FindResource("BlackColor") as SolidColorBrush;
                                ToastTypeImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Strings.SettingsUserMgmtToastRemoveInfoImageSource, UriKind.Relative));
                                ToastCloseImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Strings.SettingsUserMgmtToastRemoveCloseImageSource, UriKind.Relative));
                                ToastBorder.Background = FrameElem.FindResource("LightYellow") as SolidColorBrush;
                                break;
                            // Warning and Error share the LightOrange background but use different
                            // icons.
                            case ToastNotificationType.WARNING_NOTIFICATION:
                            case ToastNotificationType.Warning:
                                ToastMessageTitleTextblock.Foreground = ToastMessageDescTextblock.Foreground = FrameElem.FindResource("BlackColor") as SolidColorBrush;
                                ToastTypeImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Strings.ToastErrorImageSource, UriKind.Relative));
                                ToastCloseImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Strings.SettingsUserMgmtToastRemoveCloseImageSource, UriKind.Relative));
                                ToastBorder.Background = FrameElem.FindResource("LightOrange") as SolidColorBrush;
                                break;
                            case ToastNotificationType.POLICY_MGMT_ENROLLMENT_ERROR_NOTIFICATION:
                            case ToastNotificationType.Error:
                                ToastMessageTitleTextblock.Foreground = ToastMessageDescTextblock.Foreground = FrameElem.FindResource("BlackColor") as SolidColorBrush;
                                ToastTypeImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Strings.SettingsUserMgmtToastFailedImageSource, UriKind.Relative));
                                ToastCloseImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Strings.SettingsUserMgmtToastRemoveCloseImageSource, UriKind.Relative));
                                ToastBorder.Background = FrameElem.FindResource("LightOrange") as SolidColorBrush;
                                break;
                            // Types not listed leave the previous colours and icons in place.
                            default:
                                break;
                        }
                    }
                    break;

                case nameof(ToastMessageTitle):
                    ToastMessageTitleTextblock.Text = ToastMessageTitle;
                    break;

                case nameof(ToastMessageDesc):
                    ToastMessageDescTextblock.Text = ToastMessageDesc;
                    ToastMessageDescTextblock.Visibility = string.IsNullOrWhiteSpace(ToastMessageDesc) ? Visibility.Collapsed : Visibility.Visible;
                    break;

                case nameof(ShowToastNotification):
                    // Setting true turns the slide-in back on and starts the auto-close timer, and
                    // setting false hides the toast. When HideToastNotification assigns false
                    // itself, the value is already false on that second pass, so WPF raises no
                    // further callback.
                    if (ShowToastNotification == true)
                    {
                        SetValue(BaseAttachedProperty<AnimateSlideInFromBottomProperty, bool>.ValueProperty, true);
                        SetTimerToAutoCloseToastNotification();
                    }
                    else
                    {
                        HideToastNotification();
                    }
                    break;

                default:
                    break;
            }
        }

        private void SetTimerToAutoCloseToastNotification()
        {
            // The toast hides five seconds after it is shown unless it is closed first.
            timerToAutoCloseToastNotification.Interval = TimeSpan.FromSeconds(5);
            timerToAutoCloseToastNotification.Start();
            timerToAutoCloseToastNotification.Tick += (sender, args) =>
            {
                HideToastNotification();
                timerToAutoCloseToastNotification.Stop();
            };
        }

        /// <summary>
        /// A click on the close icon hides the toast at once.
        /// </summary>
        private void ToastCloseImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HideToastNotification();
        }

        private void HideToastNotification()
        {
            // Turns off the slide-in property, then clears the flag, which re-enters Refresh once
            // if it was true, and stops the timer so a pending tick does not fire later.
            SetValue(BaseAttachedProperty<AnimateSlideInFromBottomProperty, bool>.ValueProperty, false);
            ShowToastNotification = false;
            timerToAutoCloseToastNotification.Stop();
        }

        private static void SetCommand(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ToastNotification ctrl)
            {
                return;
            }
            // Only one button is configured: the horizontal one if ShowButton is set, otherwise
            // the vertical one. The branch that shows one button does not collapse the other.
            if (ctrl.ShowButton)
            {
                // Command and content are copied at this moment; later changes to them are picked
                // up only because those properties also use this callback.
                ctrl.Button.Command = ctrl.ButtonCommand;
                ctrl.Button.Content = ctrl.ButtonContent;
                ctrl.Button.Visibility = Visibility.Visible;
            }
            else if (ctrl.ShowVerticalButton)
            {
                ctrl.VerticalButton.Command = ctrl.ButtonCommand;
                ctrl.VerticalButton.Content = ctrl.ButtonContent;
                ctrl.VerticalButton.Visibility = Visibility.Visible;
            }
            else
            {
                // With neither flag set, both buttons are hidden, even if a command or content is
                // present.
                ctrl.Button.Visibility = Visibility.Collapsed;
                ctrl.VerticalButton.Visibility = Visibility.Collapsed;
            }
        }

        private static void AllignCloseButtonCommand(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ToastNotification ctrl)
            {
                return;
            }
            // Only true changes the alignment; setting the flag to false later leaves the close
            // icon centred.
            if (ctrl.IsAllignCloseButtonCenter)
            {
                ctrl.ToastCloseImage.VerticalAlignment = VerticalAlignment.Center;
            }
        }
    }
}
