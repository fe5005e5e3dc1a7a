/*
 * Works the main window's fields and buttons: saved settings filling the fields, the folder and
 * file dialogs, the registry as the game folder's source when none is set, starting the game's exe
 * and the messages when something is missing. Registered writes InstallPath into the registry that
 * Window points the runtime at, so each test that reads it sees only its own folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Stalkers_mod_glue.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// The key that takes InstallPath as a plain string.
        /// </summary>
        const string REGISTRY_GAME_DATA = @"SOFTWARE\GSC Game World\STALKER-SHOC";
        /// <summary>
        /// The key that takes InstallPath as a multi-string, whose first entry is the game folder.
        /// </summary>
        const string REGISTRY_GAME_PATH = @"SOFTWARE\GSC_Game_World\STALKER_Oblivion_Lost_Alpha";

        /// <summary>
        /// Lets the start test check that the folder field ends in exactly one separator.
        /// </summary>
        static readonly char Separator = Path.DirectorySeparatorChar;

        [Fact]
        public void Start_fills_the_fields_with_the_saved_settings()
        {
            // Open saves these values first; the form's Shown handler loads them into the
            // controls.
            using (MainForm form = Window.Open("/games/x", "/addons/a.smg", true))
            {
                Assert.Equal("/games/x", form.Get<TextBox>("stalker_path").Text);
                Assert.Equal("/addons/a.smg", form.Get<TextBox>("script_path").Text);
                Assert.True(form.Get<CheckBox>("backup").Checked);
            }
        }

        /// <summary>
        /// Sets InstallPath under one of the two keys, as the game's installer leaves it; the other key is gone.
        /// </summary>
        static string Registered(bool multiString)
        {
            string game = Window.Temp();
            // false avoids an exception when the key is absent; clearing both keeps an earlier
            // test's folder from being found.
            Registry.LocalMachine.DeleteSubKeyTree(REGISTRY_GAME_DATA, false);
            Registry.LocalMachine.DeleteSubKeyTree(REGISTRY_GAME_PATH, false);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(multiString ? REGISTRY_GAME_PATH : REGISTRY_GAME_DATA))
            {
                if (multiString)
                    key.SetValue("InstallPath", new[] { game, "unused" }, RegistryValueKind.MultiString);
                else
                    key.SetValue("InstallPath", game);
            }
            return game;
        }

        [Fact]
        public void Picking_the_game_folder_opens_where_the_registry_says_and_saves_the_choice()
        {
            string game = Registered(false);
            using (MainForm form = Window.Open(null, null))
            {
                // Answer is set up before the press because the dialog is modal and the press
                // waits until it closes; OK accepts the folder the dialog opened in.
                Window.Answer(dialog => dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick());
                form.Press("button1");
                Assert.Equal(game, form.Get<TextBox>("stalker_path").Text);
            }
            // The form is disposed here, and the settings file already holds the picked folder.
            Assert.Equal(game, Settings.Load().path);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void The_registry_gives_the_game_folder_when_none_is_set(bool multiString)
        {
            string game = Registered(multiString);
            string addon = Window.Temp();
            Window.Write(addon, "gamedata/new.txt", "new");
            // The game setting is null and the smg empty, so the copy can land only in the folder
            // the registry gives.
            Window.Install(null, Window.Write(addon, "a.smg", ""));
            Assert.True(File.Exists(Path.Combine(game, "gamedata/new.txt")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Picking_the_script_opens_in_the_script_folder_or_else_the_game_folder(bool scriptSet)
        {
            string dir = Window.Temp();
            string old_script = Window.Write(dir, "old.smg", "");
            string new_script = Window.Write(dir, "new.smg", "");
            // Game and script share one folder, so either starting folder makes the bare name
            // "new.smg" resolve to the new script.
            using (MainForm form = Window.Open(dir, scriptSet ? old_script : null))
            {
                Window.Answer(dialog =>
                {
                    // The second box is the file name; a bare name is taken in the folder the dialog opened in.
                    dialog.Controls.OfType<ComboBox>().ElementAt(1).Text = "new.smg";
                    dialog.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
                });
                form.Press("button2");
                Assert.Equal(new_script, form.Get<TextBox>("script_path").Text);
            }
            Assert.Equal(new_script, Settings.Load().script);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Starting_the_game_runs_its_exe_and_keeps_one_separator_in_the_folder(bool fromRegistry)
        {
            string game = fromRegistry ? Registered(false) : Window.Temp();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XR_3DA.exe"), Path.Combine(game, "XR_3DA.exe"));
            using (MainForm form = Window.Open(fromRegistry ? null : game, null))
            {
                form.Press("button11");
                form.Press("button11");
                // Both presses end with one separator, so a folder such as /tmp/glue-x becomes
                // /tmp/glue-x/ and a second press adds nothing; from the registry the field is
                // filled before that.
                Assert.Equal(game + Separator, form.Get<TextBox>("stalker_path").Text);
            }
            string started = Path.Combine(game, "XR_3DA.started");
            // The exe runs as its own process, so the test waits up to twenty seconds for the
            // XR_3DA.started file it writes beside itself.
            Window.Pump(() => File.Exists(started), 20);
            Assert.True(File.Exists(started));
        }

        [Theory]
        [InlineData(true, "Файл запуска не обнаружен.")]
        [InlineData(false, "Папка игры недоступна.")]
        public void Starting_the_game_reports_what_is_missing(bool folderExists, string expected)
        {
            // An existing empty folder lacks the exe, giving the first message; a missing folder
            // gives the second.
            string game = folderExists ? Window.Temp() : "/no/such/game";
            using (MainForm form = Window.Open(game, null))
            {
                form.Press("button11");
                Assert.Contains(expected, form.Messages(expected));
            }
        }
    }
}
