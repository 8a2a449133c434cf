/*
 * Holds the user settings as one persisted instance. The static constructor loads it from
 * Settings.xml through fallback paths, with a new Settings as the factory, and then fills any
 * missing volume channel. Callers mark edits with SetChanged, and Save writes only when something
 * is marked or force is passed. Changes to the scale mode raise ScaleModeChanged. Setting
 * CultureInfoCode resolves a CultureInfo and falls back to the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Sound;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;
using SolvaRel.Widgets;

namespace Overburdened
{
	public class Settings
	{
		public const string FileName = "Settings.xml";
		public const int VolumeSteps = 11;
		public const int DefaultWindowSize = 2;
		public const string DefaultCultureInfoCode = "en";

		public static readonly PersistentData<Settings> Instance;

		private ViewportScaleMode scaleMode;
		public event Action<ViewportScaleMode> ScaleModeChanged;

		public WindowMode WindowMode { get; set; }
		public ViewportScaleMode ScaleMode
		{
			get
			{
				return scaleMode;
			}
			set
			{
				// ScaleModeChanged is raised only when the value differs, so assigning the same
				// mode raises nothing.
				if (scaleMode != value)
				{
					scaleMode = value;
					OnScaleModeChanged();
				}
			}
		}
		public int WindowSize { get; set; }
		public bool ScreenShake { get; set; }

		private VolumeSettings master;
		public VolumeSettings Master
		{
			get
			{
				return master;
			}
			set
			{
				NonNullable.Set(ref master, value, "Master", "");
			}
		}

		private VolumeSettings sound;
		public VolumeSettings Sound
		{
			get
			{
				return sound;
			}
			set
			{
				NonNullable.Set(ref sound, value, "Sound", "");
			}
		}

		private VolumeSettings ambiance;
		public VolumeSettings Ambiance
		{
			get
			{
				return ambiance;
			}
			set
			{
				NonNullable.Set(ref ambiance, value, "Ambiance", "");
			}
		}

		private VolumeSettings music;
		public VolumeSettings Music
		{
			get
			{
				return music;
			}
			set
			{
				NonNullable.Set(ref music, value, "Music", "");
			}
		}

		public static readonly CultureInfo DefaultCultureInfo = CultureInfo.GetCultureInfo(DefaultCultureInfoCode);
		public bool CustomCultureSet { get; set; }
		public string CustomCultureInfoCode { get; set; }
		private string cultureInfoCode;
		[XmlIgnore]
		public string CultureInfoCode {
			get
			{
				return cultureInfoCode;
			}
			set
			{
				cultureInfoCode = value;
				// An unknown, invalid or null code makes GetCultureInfo throw, and the catch then
				// sets InvariantCulture instead.
				try
				{
					CultureInfo = CultureInfo.GetCultureInfo(value);
				}
				catch (Exception)
				{
					CultureInfo = CultureInfo.InvariantCulture;
				}
			}
		}
		[XmlIgnore]
		public CultureInfo CultureInfo { get; private set; }

		[XmlIgnore]
		public bool Changed;

		static Settings ()
		{
			Instance = PersistentData.CreateWithFallbackPaths<Settings>(OverburdenedGame.CreatePersistentDataFallbackPaths(FileName),
				new XmlFormatter(), () => new Settings());
			Instance.Load();
			// Runs after Load, so a loaded file that lacks a volume entry still ends with all four
			// channels set.
			Instance.Value.DefaultSettings();
		}

		public Settings ()
		{
			WindowMode = WindowMode.Windowed.ToggleFullscreen(true);
			ScaleMode = ViewportScaleMode.Letterbox;
			WindowSize = DefaultWindowSize;
			ScreenShake = true;
			CustomCultureSet = false;
		}

		private void DefaultSettings ()
		{
			if (master == null)
			{
				master = new VolumeSettings(null, VolumeSteps, int.MaxValue);
				// With 11 steps, the master default is 11 / 2 = 5 by integer division; the other
				// channels keep the VolumeSettings default.
				master.Volume = VolumeSteps / 2;
			}
			if (sound == null)
			{
				sound = new VolumeSettings(null, VolumeSteps, int.MaxValue);
			}
			if (ambiance == null)
			{
				ambiance = new VolumeSettings(null, VolumeSteps, int.MaxValue);
			}
			if (music == null)
			{
				music = new VolumeSettings(null, VolumeSteps, int.MaxValue);
			}
		}

		private void OnScaleModeChanged()
		{
			var handler = ScaleModeChanged;
			if (handler != null)
			{
				handler.Invoke(ScaleMode);
			}
		}

		public static void SetChanged()
		{
			Instance.Value.Changed = true;
		}

		public static void Save(bool force = false)
		{
			Settings settings = Instance.Value;
			// Changed is cleared before writing, so a later SetChanged marks new edits for the
			// next Save.
			if (settings.Changed || force)
			{
				settings.Changed = false;
				Instance.Save();
			}
		}

		public static List<string> GatherSupportedCultureInfoCodes()
		{
			// The name of each subfolder under Assets/Strings, relative to the working directory,
			// is taken as a culture code. If the folder is missing, GetDirectories throws
			// DirectoryNotFoundException.
			DirectoryInfo localeDir = new DirectoryInfo(Path.Combine("Assets", "Strings"));
			DirectoryInfo[] cultureDirs = localeDir.GetDirectories();
			var resultList = new List<string>();
			foreach (DirectoryInfo cultureDir in cultureDirs)
			{
				resultList.Add(cultureDir.Name);
			}
			return resultList;
		}
	}
}
