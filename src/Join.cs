/*
 * Copies an addon's gamedata tree into the game's gamedata folder, under the defaults read from
 * the addon's script file. open checks both paths, parses that script, reports its defaults and,
 * if asked, makes a backup folder beside the script; it then hands the addon tree to rdir, which
 * walks it and passes each file to copyfile. A file the game lacks is copied. A file the game
 * already has is backed up first, then merged as a script or config when the defaults say join, or
 * else overwritten. open sets the static fields that the walk reads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace Stalkers_mod_glue {
	class Join {
		public const string DIR_GAME_DATA = "gamedata";
		public const string DIR_BACKUP = "backup";
		
		/// <summary>
		/// One parser of each kind is reused for every file; LuaParser resets its own state at the
		/// start of each Parse.
		/// </summary>
		readonly static SmgParser smg_parser = new SmgParser();
		readonly static LuaParser lua_parser = new LuaParser();

		static Smg smg;
		static string stalker_gamedata;
		static string _backup_path;
		static string _backup_gamedata_path;

		/// <summary>
		/// Path length plus one for the separator: "C:\m\gamedata" (13 chars) gives 14, so
		/// Substring(14) turns "C:\m\gamedata\scripts\a.script" into "scripts\a.script".
		/// </summary>
		static int _addon_gamedataIndex;
		static bool _backup;

		public static void open(string pt, string script, bool backup) {
			if (!Directory.Exists(pt)) {
				MainForm.PrintError("Папка игры недоступна.");
				return;
			}
			if (!File.Exists(script)) {
				MainForm.PrintError("Сценарий недоступен.");
				return;
			}
			if (pt[pt.Length - 1] != Path.DirectorySeparatorChar) {
				pt += Path.DirectorySeparatorChar;
			}
			stalker_gamedata = pt + DIR_GAME_DATA + Path.DirectorySeparatorChar;
			try {
				// A script that fails to parse is reported, and nothing is copied.
				smg = smg_parser.Parse(script);
			} catch (Exception e) {
				MainForm.PrintError(e.Message);
				return;
			}
			MainForm.Print("По умолчанию файлы конфигов ");
			switch (smg.Default.configs) {
				case FileState.replace:
					MainForm.PrintLn("заменяются новыми.");
					break;
				case FileState.join:
					MainForm.PrintLn("соединяются.");
					break;
			}
			MainForm.Print("По умолчанию файлы скриптов ");
			switch (smg.Default.scripts) {
				case FileState.replace:
					MainForm.PrintLn("заменяются новыми.");
					break;
				case FileState.join:
					MainForm.PrintLn("соединяются.");
					break;
			}
			MainForm.Print("По умолчанию функции в скриптах ");
			switch (smg.Default.script_functions) {
				case ScriptFunctionState.keep:
					MainForm.PrintLn("не заменяются новыми.");
					break;
				case ScriptFunctionState.replace:
					MainForm.PrintLn("заменяются новыми.");
					break;
				case ScriptFunctionState.before:
					MainForm.PrintLn("дополняются сверху.");
					break;
				case ScriptFunctionState.after:
					MainForm.PrintLn("дополняются снизу.");
					break;
			}

			string addon_gamedata = Path.GetDirectoryName(script) + Path.DirectorySeparatorChar + DIR_GAME_DATA;
			_addon_gamedataIndex = addon_gamedata.Length + 1;

			_backup = backup;
			if (_backup) {
				_backup_path = Path.GetDirectoryName(script) + Path.DirectorySeparatorChar + DIR_BACKUP;
				_backup_gamedata_path = _backup_path + Path.DirectorySeparatorChar + DIR_GAME_DATA;
				Directory.CreateDirectory(_backup_gamedata_path);
			}

			try {
				// An exception ends the walk and leaves the files not yet reached untouched; the
				// closing message is printed either way.
				rdir(addon_gamedata);
			} catch (Exception e) {
				MainForm.PrintError(e.Message);
			}

			MainForm.PrintLn("Готово.");
		}

		static void rdir(string path) {
			// Subfolders come before this folder's files, so the deepest files are copied first.
			string[] dirs = Directory.GetDirectories(path);
			foreach (string dir in dirs) {
				rdir(dir);
			}
			{
				string stalkerPath = stalker_gamedata;
				// The root maps to the game's gamedata folder itself; Substring at the index would
				// run past the end of its path.
				if (_addon_gamedataIndex < path.Length) {
					stalkerPath += path.Substring(_addon_gamedataIndex);
				}
				if (!Directory.Exists(stalkerPath)) {
					Directory.CreateDirectory(stalkerPath);
				}
				string[] files = Directory.GetFiles(path);
				foreach (string file in files) {
					copyfile(file);
					// The walk runs on the form's thread, so the form handles its messages between
					// files.
					Application.DoEvents();
				}
			}
		}

		static void copyfile(string addonfile) {
			string cur_path = addonfile.Substring(_addon_gamedataIndex);
			string stalkerfile = stalker_gamedata + cur_path;
			// The backup is taken before any write, so it holds the game's file as it was before
			// this copy.
			if (File.Exists(stalkerfile)) {
				if (_backup) {
					CopyInBackup(stalkerfile, cur_path);
				}
				// ".script" files follow the scripts default, ".ltx" files the configs default; other
				// files are copied over.
				{
					string ext = Path.GetExtension(addonfile);
					if (ext == Smg.EXT_SCRIPT && smg.Default.scripts == FileState.join) {
						MainForm.PrintLn("Совмещение скриптов: " + cur_path);
						
						// Merges this path's rules from the script, the addon's file and the
						// game's file, and saves the result over the game's file.
						Lua joined_script = Lua.Join(smg.GetLuaScript(cur_path), lua_parser.Parse(addonfile), lua_parser.Parse(stalkerfile));
						joined_script.Save(stalkerfile);
						return;
					}
					if (ext == Smg.EXT_CONFIG && smg.Default.configs == FileState.join) {
						MainForm.PrintLn("Совмещение конфигов: " + cur_path);
						
						List<LtxBlock> newLtx = Ltx.Parse(addonfile);
						List<LtxBlock> stalkerLtx = Ltx.Parse(stalkerfile);
						List<LtxBlock> joinedLtx = Ltx.Join(stalkerLtx, newLtx);
						Ltx.Save(stalkerfile, joinedLtx);
						return;
					}
					MainForm.PrintLn("Копирование: " + cur_path);
					File.Copy(addonfile, stalkerfile, true);
					return;
				}
			} else {
				MainForm.PrintLn("Копирование: " + cur_path);
				File.Copy(addonfile, stalkerfile);
			}
		}

		static void CopyInBackup(string stalkerfile, string cur_path) {
			MainForm.PrintLn("BackUp: " + cur_path);
			string backup_file_path = _backup_gamedata_path + Path.DirectorySeparatorChar + cur_path;
			string backup_file_dir = Path.GetDirectoryName(backup_file_path);
			if (!Directory.Exists(backup_file_dir)) {
				Directory.CreateDirectory(backup_file_dir);
			}
			File.Copy(stalkerfile, backup_file_path, true);
		}
	}
}
