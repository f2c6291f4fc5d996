/*
 * Holds the program's persistent settings and stores them as JSON in settings.txt. Load either
 * fills in defaults when the file is missing or deserializes a second instance and copies each
 * value onto this one. Save overwrites the file with the current state, so a caller that wants to
 * keep the other values must Load, change one, then Save.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObdaRia.ModelView
{
	public class Settings : ViewModel
	{
		/// <summary>
		/// These backing fields have no JsonInclude, which the serializer needs to write a field by
		/// default. They are therefore stored once, through their properties.
		/// </summary>
		public string _Ssid;
		public string _Pw;

		[JsonInclude]
		public int RgbMode;
		[JsonInclude]
		public byte RgbColorR;
		[JsonInclude]
		public byte RgbColorG;
		[JsonInclude]
		public byte RgbColorB;
		[JsonInclude]
		public byte RgbColorA;

		[JsonInclude]
		public string Language;
		[JsonInclude]
		public string PresetsGalleryPath;

		[JsonInclude]
		public bool EnableDynamicProfileSwitching;
		[JsonInclude]
		public int DynamicProfileSwithingDefaultProfile;

		[JsonInclude]
		public string TzId;

		[JsonInclude]
		public int PcinfoFreshFrequencyIndex;

		public bool _AutoStart;
		public bool _AutoResetDeviceWhenLaunch;

		[JsonInclude]
		public string Ssid
		{
			get => _Ssid;
			set
			{
				// Notifies only on a real change, so assigning the same value during Load raises
				// no event.
				if (_Ssid != value)
				{
					_Ssid = value;
					OnPropertyChanged(nameof(Ssid));
				}
			}
		}//Ssid

		[JsonInclude]
		public string Pw
		{
			get => _Pw;
			set
			{
				if (_Pw != value)
				{
					_Pw = value;
					OnPropertyChanged(nameof(Pw));
				}
			}
		}//Pw

		[JsonInclude]
		public bool AutoStart
		{
			get => _AutoStart;
			set
			{
				if (_AutoStart != value)
				{
					_AutoStart = value;
					OnPropertyChanged(nameof(AutoStart));
				}
			}
		}//AutoStart

		[JsonInclude]
		public bool AutoResetDeviceWhenLaunch
		{
			get => _AutoResetDeviceWhenLaunch;
			set
			{
				if (_AutoResetDeviceWhenLaunch != value)
				{
					_AutoResetDeviceWhenLaunch = value;
					OnPropertyChanged(nameof(AutoResetDeviceWhenLaunch));
				}
			}
		}//AutoResetDeviceWhenLaunch

		private string getSavedFilePath()
		{
			// The path is relative to the current working directory, not the executable's folder.
			// Starting the program from another directory reads and writes a different file.
			return Directory.GetCurrentDirectory() + @"\settings.txt";
		}//getSavedFilePath()

		public void Save()
		{
			var fullPath = getSavedFilePath();
			if (File.Exists(fullPath))
			{
				File.Delete(fullPath);
			}//if
			var configString = System.Text.Json.JsonSerializer.Serialize(this);
			File.WriteAllText(fullPath, configString);
			Trace.WriteLine("save : " + fullPath);
		}//Save()

		public void Load()
		{
			if (!File.Exists(getSavedFilePath()))
			{
				Ssid = "";
				Pw = "";
				PcinfoFreshFrequencyIndex = 1;
				AutoStart = false;
				TzId = TimeZoneInfo.Local.Id;
				this.PresetsGalleryPath = "";
				EnableDynamicProfileSwitching = false;
				DynamicProfileSwithingDefaultProfile = 1;
				AutoResetDeviceWhenLaunch = false;
				Language = "";
				RgbMode = 0;
				RgbColorR = 255;
				RgbColorG = 255;
				RgbColorB = 255;
				RgbColorA = 255;
				return;
			}

			//若是读取完成的
			var fileStr = File.ReadAllText(getSavedFilePath());
			// Deserializing into a separate object and copying its values keeps this instance, and
			// any bindings to it, in place.
			var config = System.Text.Json.JsonSerializer.Deserialize<Settings>(fileStr);
			this.Ssid = config.Ssid;
			this.Pw = config.Pw;
			this.PcinfoFreshFrequencyIndex = config.PcinfoFreshFrequencyIndex;
			this.AutoStart = config.AutoStart;
			this.TzId = config.TzId;
			this.PresetsGalleryPath = config.PresetsGalleryPath;
			// Files written without a time zone fall back to the local zone, as on first run.
			if (TzId == null)
			{
				TzId = TimeZoneInfo.Local.Id;
			}

			EnableDynamicProfileSwitching = config.EnableDynamicProfileSwitching;
			DynamicProfileSwithingDefaultProfile = config.DynamicProfileSwithingDefaultProfile;

			AutoResetDeviceWhenLaunch = config.AutoResetDeviceWhenLaunch;
			Language = config.Language;

			RgbMode = config.RgbMode;
			RgbColorR = config.RgbColorR;
			RgbColorG = config.RgbColorG;
			RgbColorB = config.RgbColorB;
			RgbColorA = config.RgbColorA;
		}//Load()
		public int GetPcinfoRefreshFreqInSec()
		{
			int result = 0;
			// Maps the combo index to seconds: 0 gives 0, 1 gives 3, 2 gives 10, 3 gives 30 and 4
			// gives 60, and any other index also gives 0. The default index 1 thus means 3
			// seconds.
			switch (PcinfoFreshFrequencyIndex)
			{
				case 0:
					result = 0;
					break;
				case 1:
					result = 3;
					break;
				case 2:
					result = 10;
					break;
				case 3:
					result = 30;
					break;
				case 4:
					result = 60;
					break;
			}//switch
			return result;
		}//GetPcinfoRefreshFreqInSec()
	}//class Settings
}//namespace ObdaRia.ModelView
