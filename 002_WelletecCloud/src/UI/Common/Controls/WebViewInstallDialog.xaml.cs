using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ReactiveUI;

namespace Welletec.Cloud.UI.Common.Controls;

public class WebViewInstallDialog : UserControl, IComponentConnector
{
    private bool _contentLoaded;

    public static readonly DependencyProperty OkCommandProperty =
        DependencyProperty.Register(nameof(OkCommand), typeof(ReactiveCommand<Unit, Unit>), typeof(WebViewInstallDialog));

    public static readonly DependencyProperty CloseCommandProperty =
        DependencyProperty.Register(nameof(CloseCommand), typeof(ReactiveCommand<Unit, Unit>), typeof(WebViewInstallDialog));

    public static readonly DependencyProperty MessageTitleProperty =
        DependencyProperty.Register(nameof(MessageTitle), typeof(string), typeof(WebViewInstallDialog));

    public static readonly DependencyProperty MessageDescriptionProperty =
        DependencyProperty.Register(nameof(MessageDescription), typeof(string), typeof(WebViewInstallDialog));

    public static readonly DependencyProperty OkCommandTextProperty =
        DependencyProperty.Register(nameof(OkCommandText), typeof(string), typeof(WebViewInstallDialog));

    public static readonly DependencyProperty ShowUserConfirmDialogProperty =
        DependencyProperty.Register(nameof(ShowUserConfirmDialog), typeof(bool), typeof(WebViewInstallDialog));

    public ReactiveCommand<Unit, Unit> OkCommand
    {
        get
        {
            return (ReactiveCommand<Unit, Unit>)(object)GetValue(OkCommandProperty);
        }
        set
        {
            SetValue(OkCommandProperty, value);
        }
    }

    public ReactiveCommand<Unit, Unit> CloseCommand
    {
        get
        {
            return (ReactiveCommand<Unit, Unit>)(object)GetValue(CloseCommandProperty);
        }
        set
        {
            SetValue(CloseCommandProperty, value);
        }
    }

    public string MessageTitle
    {
        get
        {
            return (string)(object)GetValue(MessageTitleProperty);
        }
        set
        {
            SetValue(MessageTitleProperty, value);
        }
    }

    public string MessageDescription
    {
        get
        {
            return (string)(object)GetValue(MessageDescriptionProperty);
        }
        set
        {
            SetValue(MessageDescriptionProperty, value);
        }
    }

    public string OkCommandText
    {
        get
        {
            return (string)(object)GetValue(OkCommandTextProperty);
        }
        set
        {
            SetValue(OkCommandTextProperty, value);
        }
    }

    public bool ShowUserConfirmDialog
    {
        get
        {
            return (bool)(object)GetValue(ShowUserConfirmDialogProperty);
        }
        set
        {
            SetValue(ShowUserConfirmDialogProperty, value);
        }
    }

    public WebViewInstallDialog()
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
            Uri resourceLocator = new Uri("/Dalradex Cloud;component/common/controls/dialog/webviewinstalldialog.xaml", UriKind.Relative);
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
