using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views;

/// <summary>
///     Interaction logic for BackupView.xaml
/// </summary>
public partial class BackupView : UserControl
{
	public BackupView()
	{
		InitializeComponent();
	}
}
