using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views;

/// <summary>
/// Interaction logic for WhatToBackupView.xaml
/// </summary>
public partial class WhatToBackupView : UserControl
{
    public WhatToBackupView()
    {
        // Layout and behaviour are defined in the XAML.
        InitializeComponent();
    }

    
}
