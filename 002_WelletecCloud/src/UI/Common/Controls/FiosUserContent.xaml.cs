using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Welletec.Cloud.UI.Common.Controls;

public class FiosUserContent : UserControl, IComponentConnector
{
    private bool _contentLoaded;

    public static readonly DependencyProperty ShowBannerMessageProperty =
        DependencyProperty.Register(nameof(ShowBannerMessage), typeof(bool), typeof(FiosUserContent));

    public static readonly DependencyProperty SubHeader1HeightProperty =
        DependencyProperty.Register(nameof(SubHeader1Height), typeof(double), typeof(FiosUserContent), new PropertyMetadata((object)0.0, Refresh));

    public static readonly DependencyProperty SubHeader1WidthProperty =
        DependencyProperty.Register(nameof(SubHeader1Width), typeof(double), typeof(FiosUserContent), new PropertyMetadata((object)0.0, Refresh));

    public static readonly DependencyProperty SubHeader2HeightProperty =
        DependencyProperty.Register(nameof(SubHeader2Height), typeof(double), typeof(FiosUserContent), new PropertyMetadata((object)0.0, Refresh));

    public static readonly DependencyProperty SubHeader2WidthProperty =
        DependencyProperty.Register(nameof(SubHeader2Width), typeof(double), typeof(FiosUserContent), new PropertyMetadata((object)0.0, Refresh));

    public static readonly DependencyProperty IsFiosNewUserProperty =
        DependencyProperty.Register(nameof(IsFiosNewUser), typeof(bool), typeof(FiosUserContent), new PropertyMetadata((object)false, Refresh));

    public static readonly DependencyProperty IsFiosExistingUserProperty =
        DependencyProperty.Register(nameof(IsFiosExistingUser), typeof(bool), typeof(FiosUserContent), new PropertyMetadata((object)false, Refresh));

    internal TextBlock txtSubHeader1;
    internal TextBlock txtContentForFiosNewUser;
    internal TextBlock txtContentForFiosExistingUser;
    internal Button btnSelectPlan;
    internal Button btnChangePlan;

    public bool IsFiosNewUser
    {
        get
        {
            return (bool)(object)GetValue(IsFiosNewUserProperty);
        }
        set
        {
            SetValue(IsFiosNewUserProperty, value);
        }
    }

    public bool IsFiosExistingUser
    {
        get
        {
            return (bool)(object)GetValue(IsFiosExistingUserProperty);
        }
        set
        {
            SetValue(IsFiosExistingUserProperty, value);
        }
    }

    public bool ShowBannerMessage
    {
        get
        {
            return (bool)(object)GetValue(ShowBannerMessageProperty);
        }
        set
        {
            SetValue(ShowBannerMessageProperty, value);
        }
    }

    public double SubHeader1Height
    {
        get
        {
            return (double)(object)GetValue(SubHeader1HeightProperty);
        }
        set
        {
            SetValue(SubHeader1HeightProperty, value);
        }
    }

    public double SubHeader1Width
    {
        get
        {
            return (double)(object)GetValue(SubHeader1WidthProperty);
        }
        set
        {
            SetValue(SubHeader1WidthProperty, value);
        }
    }

    public double SubHeader2Height
    {
        get
        {
            return (double)(object)GetValue(SubHeader2HeightProperty);
        }
        set
        {
            SetValue(SubHeader2HeightProperty, value);
        }
    }

    public double SubHeader2Width
    {
        get
        {
            return (double)(object)GetValue(SubHeader2WidthProperty);
        }
        set
        {
            SetValue(SubHeader2WidthProperty, value);
        }
    }

    private static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FiosUserContent && e.Property != null)
        {
            ((FiosUserContent)d).SetTheValues(e.Property.Name);
        }
    }

    private void SetTheValues(string propertyName)
    {
        if (propertyName == "SubHeader1Height")
        {
            ((FrameworkElement)txtSubHeader1).Height = SubHeader1Height;
        }
        else if (propertyName == "SubHeader2Height")
        {
            ((FrameworkElement)txtContentForFiosNewUser).Height = SubHeader2Height;
        }
        if (propertyName == "SubHeader1Width")
        {
            ((FrameworkElement)txtSubHeader1).Width = SubHeader1Width;
        }
        else if (propertyName == "SubHeader2Width")
        {
            ((FrameworkElement)txtContentForFiosNewUser).Width = SubHeader2Width;
        }
        if (propertyName == "IsFiosNewUser")
        {
            ((UIElement)txtContentForFiosNewUser).Visibility = (IsFiosNewUser ? Visibility.Visible : Visibility.Collapsed);
            ((UIElement)btnSelectPlan).Visibility = (IsFiosNewUser ? Visibility.Visible : Visibility.Collapsed);
            ((UIElement)txtContentForFiosExistingUser).Visibility = (IsFiosNewUser ? Visibility.Collapsed : Visibility.Visible);
            ((UIElement)btnChangePlan).Visibility = (IsFiosNewUser ? Visibility.Collapsed : Visibility.Visible);
        }
        else if (propertyName == "IsFiosExistingUser")
        {
            ((UIElement)txtContentForFiosExistingUser).Visibility = (IsFiosExistingUser ? Visibility.Visible : Visibility.Collapsed);
            ((UIElement)btnChangePlan).Visibility = (IsFiosExistingUser ? Visibility.Visible : Visibility.Collapsed);
            ((UIElement)txtContentForFiosNewUser).Visibility = (IsFiosExistingUser ? Visibility.Collapsed : Visibility.Visible);
            ((UIElement)btnSelectPlan).Visibility = (IsFiosExistingUser ? Visibility.Collapsed : Visibility.Visible);
        }
    }

    public FiosUserContent()
    {
        InitializeComponent();
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "8.0.11.0")]
    public void InitializeComponent()
    {
        if (!_contentLoaded)
        {
            _contentLoaded = true;
            Uri resourceLocator = new Uri("/Dalradex Cloud;component/common/controls/fiosuser/fiosusercontent.xaml", UriKind.Relative);
            Application.LoadComponent((object)this, resourceLocator);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "8.0.11.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
            case 1:
                txtSubHeader1 = (TextBlock)target;
                return;
            case 2:
                txtContentForFiosNewUser = (TextBlock)target;
                return;
            case 3:
                txtContentForFiosExistingUser = (TextBlock)target;
                return;
            case 4:
                btnSelectPlan = (Button)target;
                return;
            case 5:
                btnChangePlan = (Button)target;
                return;
            default:
                _contentLoaded = true;
                return;
        }
    }
}
