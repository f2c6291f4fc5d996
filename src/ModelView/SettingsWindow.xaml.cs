/*
 * Edits the stored settings through a window bound to one Settings instance loaded at
 * construction. The refresh interval and time zone live as combo indices and reach the settings
 * only through the Save button. Language changes are saved immediately, and auto-start is applied
 * directly to the current user's Run registry key. A separate button regenerates a PC information
 * log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ObdaRia.Properties;

namespace ObdaRia.ModelView
{
	/// <summary>
	/// SettingsWindow.xaml 的交互逻辑
	/// </summary>
	public partial class SettingsWindow : Window
	{
		public Settings _settings = new Settings();

		public SettingsWindow()
		{
			InitializeComponent();
			// Insert code required on object creation below this point.
			
			_settings.Load();
			this.ui_settings.DataContext = _settings;
			ui_settings_pcinfo_refresh.SelectedIndex = _settings.PcinfoFreshFrequencyIndex;

			var lst = TimeZoneInfo.GetSystemTimeZones();
			ui_settings_timezone.ItemsSource = lst;
			// This lookup and Save both index the same system time-zone list, so a combo index
			// maps back to a time-zone ID. An ID unknown to the system makes
			// FindSystemTimeZoneById throw.
			ui_settings_timezone.SelectedIndex = lst.IndexOf(TimeZoneInfo.FindSystemTimeZoneById(_settings.TzId));

			var language_setting = new List<string> { "English", "中文", "日本語" };
			ui_combo.ItemsSource = language_setting;
			Trace.WriteLine(_settings.Language);
			// The order of this display list must match the order of the language constants in
			// OnLanguageChanged. A stored language matching none of them leaves no item selected.
			if (_settings.Language.Equals(LanguageSelectWindow.L_English)) ui_combo.SelectedIndex = 0;
			else if (_settings.Language.Equals(LanguageSelectWindow.L_Chinese)) ui_combo.SelectedIndex = 1;
			else if (_settings.Language.Equals(LanguageSelectWindow.L_Japanese)) ui_combo.SelectedIndex = 2;


		}

		private void Save_Button_Click(object sender, RoutedEventArgs e)
		{
			_settings.PcinfoFreshFrequencyIndex = ui_settings_pcinfo_refresh.SelectedIndex;

			var lst = TimeZoneInfo.GetSystemTimeZones();
			_settings.TzId = lst[ui_settings_timezone.SelectedIndex].Id;

			_settings.Save();
			Close();
		}

		private void Auto_Start_Checked(object sender, RoutedEventArgs e)
		{
			//添加注册表项 实现开机自动启动
			using RegistryKey runKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
			// The Run value points to an executable in the same folder as this assembly.
			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\" + "TorriLor Config.exe";
			Trace.WriteLine("Auto_Start_Checked path=" + path);
			if (runKey == null)
				return;
			runKey.SetValue("TorriLor Config", path);
		}

		private void Auto_Start_Unchecked(object sender, RoutedEventArgs e)
		{
			using RegistryKey runKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
			runKey?.DeleteValue("TorriLor Config");
			Trace.WriteLine("Auto_Start_Unchecked");
		}

		private void Auto_Reset_Checked(object sender, RoutedEventArgs e)
		{
			_settings.AutoResetDeviceWhenLaunch = true;
			Trace.WriteLine($"Auto_Reset_Checked");
		}

		private void Auto_Reset_Unchecked(object sender, RoutedEventArgs e)
		{
			_settings.AutoResetDeviceWhenLaunch = false;
			Trace.WriteLine($"Auto_Reset_Unchecked");
		}

		private void SettingsGeneratePcInfo_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			// The button is disabled so the log is generated once; this handler does not enable it
			// again.
			btn!.IsEnabled = false;
			var pcinfo = new Comunication.PcInfo();
			pcinfo.RemoveLog();
			pcinfo.DoGetMonitorData(true);
			MessageBox.Show(
				Resource.GerneratePcInfoFileHint,
				Resource.GerneratePcInfoFileHintCaption,
				MessageBoxButton.OK,
				MessageBoxImage.Information,
				MessageBoxResult.OK);
		}

		private void OnLanguageChanged(object sender, RoutedEventArgs e)
		{
			var language_setting = new List<string> { LanguageSelectWindow.L_English, LanguageSelectWindow.L_Chinese, LanguageSelectWindow.L_Japanese };
			Trace.WriteLine("OnLanguageChanged idx = " + ui_combo.SelectedIndex.ToString());
			_settings.Language = language_setting[ui_combo.SelectedIndex];
			// Saving here writes the whole settings object, including any other values already
			// changed through the bindings.
			_settings.Save();
		}

	}//class SettingsWindow
}//namespace ObdaRia.ModelView
