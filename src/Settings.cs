using System;
using System.IO;
using System.Xml.Serialization;

namespace Stalkers_mod_glue {
	/// <summary>
	/// What the main window keeps between runs, in a plain XML file beside the program; the
	/// message box's text and countdown are not saved.
	/// </summary>
	public class Settings {
		static readonly string FILE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml");

		public string path;
		public string script;
		public bool backup;

		[XmlIgnore]
		public string debug;
		[XmlIgnore]
		public int debug_sec;

		public static Settings Load() {
			if (!File.Exists(FILE)) {
				return new Settings();
			}
			using (FileStream stream = File.OpenRead(FILE)) {
				return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
			}
		}

		public void Save() {
			using (FileStream stream = File.Create(FILE)) {
				new XmlSerializer(typeof(Settings)).Serialize(stream, this);
			}
		}
	}
}
