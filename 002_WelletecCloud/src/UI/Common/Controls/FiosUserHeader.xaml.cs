using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Welletec.Cloud.UI.Common.Controls;

public class FiosUserHeader : UserControl, IComponentConnector
{
    private bool _contentLoaded;

    public static readonly DependencyProperty ShowBannerMessageProperty =
        DependencyProperty.Register(nameof(ShowBannerMessage), typeof(bool), typeof(FiosUserHeader));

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

    public FiosUserHeader()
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
            Uri resourceLocator = new Uri("/Dalradex Cloud;component/common/controls/fiosuser/fiosuserheader.xaml", UriKind.Relative);
            Application.LoadComponent((object)this, resourceLocator);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "8.0.11.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
        _contentLoaded = true;
    }
}
