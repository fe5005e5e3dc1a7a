using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Stalkers_mod_glue {
	public partial class MainForm : Form {
		// Пути в реестре к игре
		const string REGISTRY_GAME_DATA = @"SOFTWARE\GSC Game World\STALKER-SHOC"; // для SHOC
		/// <summary>
		/// Registry fallback tried when the first key is missing.
		/// </summary>
		const string REGISTRY_GAME_PATH = @"SOFTWARE\GSC_Game_World\STALKER_Oblivion_Lost_Alpha";
		// Исполняемый файл
		const string GAME_PROCESS_NAME = "XR_3DA.exe";

		static Settings settings;
		
		public MainForm() {
			InitializeComponent();
		}

		void MainFormShown(object sender, EventArgs e) {
			settings = Settings.Load();

			// Mono raises TextChanged for a null text, which would turn a setting not yet made into
			// an empty one.
			stalker_path.Text = settings.path ?? "";
			script_path.Text = settings.script ?? "";
			backup.Checked = settings.backup;
		}

		void Button1Click(object sender, EventArgs e) {
			if (settings.path == null) {
				FindGame();
			}
			folderBrowserDialog.SelectedPath = settings.path;
			if (folderBrowserDialog.ShowDialog() == DialogResult.OK) {
				settings.path = stalker_path.Text = folderBrowserDialog.SelectedPath;
			}
			settings.Save();
		}

		void Button2Click(object sender, EventArgs e) {
			string initialFile;
			if (settings.script != null) {
				initialFile = settings.script;
			} else if (settings.path != null) {
				// The closing separator makes the game folder the dialog's folder, with no file name.
				initialFile = settings.path + Path.DirectorySeparatorChar;
			} else {
				initialFile = null;
			}
			openFileDialog.InitialDirectory = Path.GetDirectoryName(initialFile);
			openFileDialog.FileName = Path.GetFileName(initialFile);
			if (openFileDialog.ShowDialog() == DialogResult.OK) {
				settings.script = script_path.Text = openFileDialog.FileName;
			}
			settings.Save();
		}

		void Button11Click(object sender, EventArgs e) {
			if (settings.path == null) {
				FindGame();
			}
			if (!Directory.Exists(settings.path)) {
				PrintError("Папка игры недоступна.");
				return;
			}
			// The folder may have come from the registry.
			stalker_path.Text = settings.path;
			if (stalker_path.Text[stalker_path.Text.Length - 1] != Path.DirectorySeparatorChar) {
				stalker_path.Text += Path.DirectorySeparatorChar;
			}
			string stalker_process = stalker_path.Text + GAME_PROCESS_NAME;
			if (!File.Exists(stalker_process)) {
				PrintError("Файл запуска не обнаружен.");
				return;
			}
			System.Diagnostics.Process.Start(stalker_process);
		}

		void Button12Click(object sender, EventArgs e) {
			if (settings.script == null) {
				PrintError("Сценарий недоступен.");
				return;
			}
			if (settings.path == null) {
				FindGame();
			}
			Join.open(settings.path, settings.script, settings.backup);
		}
		
		void StalkerPathChanged(object sender, EventArgs e) {
			settings.path = stalker_path.Text;
		}
		
		void ScriptPathChanged(object sender, EventArgs e) {
			settings.script = script_path.Text;
		}

		void BackupChanged(object sender, EventArgs e) {
			settings.backup = backup.Checked;
		}

		static void FindGame() {
			RegistryKey gameRegKey = Registry.LocalMachine.OpenSubKey(REGISTRY_GAME_DATA); // для SHOC
			if (gameRegKey == null) {
				gameRegKey = Registry.LocalMachine.OpenSubKey(REGISTRY_GAME_PATH); // для 1.4
			}
			if (gameRegKey != null) {
				// A key with no InstallPath gives an empty folder, which is then reported as unavailable.
				object gameFolder = gameRegKey.GetValue("InstallPath", "");
				// A multi-string value holds the folder in its first string.
				if (gameFolder.GetType().IsArray) {
					settings.path = ((string[])gameFolder)[0];
				} else {
					settings.path = gameFolder.ToString();
				}
				gameRegKey.Close();
			}
		}

		/// <summary>
		/// Keeps the message for ten timer ticks instead of one.
		/// </summary>
		public static void Debug(string text) {
			settings.debug += text;
			settings.debug_sec = 10;
		}

		public static void Print(string text) {
			settings.debug += text;
			settings.debug_sec = 1;
		}

		public static void PrintLn(string text) {
			settings.debug += text + "<br>";
			settings.debug_sec = 1;
		}

		public static void PrintError(string text) {
			settings.debug += "<font color=red>" + text + "<br>";
			settings.debug_sec = 1;
		}

		/// <summary>
		/// The messages are shown on every tick; they are cleared only once their tick count has
		/// reached zero.
		/// </summary>
		void Timer_DebugTick(object sender, EventArgs e) {
			// The box shows plain text: a line to each <br>, with no tags.
			messages.Text = settings.debug?.Replace("<font color=red>", "").Replace("<br>", Environment.NewLine);
			if (settings.debug_sec > 0) {
				settings.debug_sec -= 1;
				return;
			}
			settings.debug = null;
		}
	}
}
