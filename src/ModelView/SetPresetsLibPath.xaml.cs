/*
 * Lets the user pick a folder for the presets gallery. The window shows the stored path when it
 * opens, writes a newly chosen folder back to the settings at once, and leaves OK only to close
 * the dialog.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Win32;


namespace ObdaRia.ModelView
{
	/// <summary>
	/// SetPresetsLibPath.xaml 的交互逻辑
	/// </summary>
	public partial class SetPresetsLibPath : Window
	{
		private string Path;

		public SetPresetsLibPath()
		{
			this.InitializeComponent();
			// Insert code required on object creation below this point.
			var s = new Settings();
			s.Load();
			Path = s.PresetsGalleryPath;
			ui_path.Text = Path;
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// UseShellExecute makes the shell open the URI with its default handler.
			var psi = new ProcessStartInfo
			{
				FileName = e.Uri.AbsoluteUri,
				UseShellExecute = true
			};
			Process.Start(psi);
		}//Hyperlink_RequestNavigate()

		private void Locate_Click(object sender, RoutedEventArgs e)
		{
			OpenFolderDialog folderDialog = new OpenFolderDialog();
			if (folderDialog.ShowDialog() == true)
			{
				Path = folderDialog.FolderName;
				ui_path.Text = Path;

				// Loading before saving keeps every other stored setting; only the gallery path
				// changes.
				var s = new Settings();
				s.Load();
				s.PresetsGalleryPath = Path;
				s.Save();
			}
		}//Locate_Click()

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			Close();
		}//OK_Click()

	}//class SetPresetsLibPath
}//namespace ObdaRia.ModelView
