/*
 * Holds the application settings as public fields with defaults, saved and loaded through the
 * inherited serializer under the ".cfg" name. Deserialize always returns an object: when loading
 * throws, it falls back to a default-constructed Config. Clone copies every field shallowly and
 * then replaces Items with the result of Utility.Clone, so UpdateConfig stays shared with the
 * source.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Toolkit.Updater;
using Toolkit;
using Toolkit.Updater.Data;

namespace prirolor
{
	public class Config : Serializable, ICloneable
	{
		public string BackupDir = "";
		public List<Item> Items = new List<Item>();
		public int BackupDelay = 7;
		public int IgnoreSeconds = 2;
		public string DeletedSuffix = ".deleted";
		public int FullScanInterval = 239;
		public int PurgeDays = 3;
		public int LogMaxLines = 1000;
		public int ProcessPriority = 5;
		public int StartupDelay = 5;
		public bool StatusMonitorShowInTaskbar = true;
		public int StatusMonitorShowZOrder = 1;
		public bool StatusMonitorOnStartup;
		public UpdateConfig UpdateConfig = new UpdateConfig();

		public void Serialize()
		{
			base.Serialize(".cfg");
		}

		public static Config Deserialize()
		{
			try
			{
				return Deserialize<Config>(".cfg");
			}
			catch
			{
				// Any exception from loading is swallowed here, and callers get the defaults.
				return new Config();
			}
		}

		public Config Clone()
		{
			// MemberwiseClone copies references, so every reference field still points at the
			// source's objects until it is replaced below.
			var newCfg = (Config)this.MemberwiseClone();
			newCfg.Items = Utility.Clone(this.Items);
			return newCfg;
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public string GetBackupDir()
		{
			return Toolkit.IO.Utility.PathNormalizeWithFullPath(this.BackupDir);
		}
	}
}
