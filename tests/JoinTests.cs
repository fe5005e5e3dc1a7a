/*
 * Each test gets its own empty game folder and add-on folder, puts files under gamedata in one or
 * both, writes an .smg script beside the add-on's gamedata, and presses the install button through
 * Window before reading the game's files back. The tests cover a plain copy with the message box's
 * exact lines, a backup of a replaced file, the reports for unusable input, .ltx section and key
 * merging, and the split between the configs and scripts defaults.
 */
using System;
using System.IO;
using Xunit;

namespace Stalkers_mod_glue.Tests
{
    /// <summary>
    /// Installs through the install button: a game folder and an add-on folder with its .smg script and gamedata.
    /// </summary>
    public class JoinTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with two fresh temp
        /// folders.
        /// </summary>
        readonly string game = Window.Temp();
        readonly string addon = Window.Temp();

        /// <summary>
        /// The script lands at the add-on folder's root, next to gamedata; its returned full path
        /// is what Window.Open saves as the script setting.
        /// </summary>
        string Smg(string text)
        {
            return Window.Write(addon, "addon.smg", text);
        }

        /// <summary>
        /// The name is relative to gamedata, as in "config/x.ltx".
        /// </summary>
        string Game(string name)
        {
            return File.ReadAllText(Path.Combine(game, "gamedata", name));
        }

        [Fact]
        public void Install_copies_what_the_game_lacks_and_tells_the_defaults()
        {
            Window.Write(addon, "gamedata/textures/t.dds", "texture");
            // The script sets only configs, yet the box reports defaults for configs, scripts and
            // script functions, so the other two get their values without being named.
            string messages = Window.Install(game, Smg("[info]\nname = \"test\"\n[default]\nconfigs = join\n"));
            Assert.Equal("texture", Game("textures/t.dds"));
            // A line to each message, as the box shows it, with no markup.
            Assert.Equal(new[] { "По умолчанию файлы конфигов соединяются.", "По умолчанию файлы скриптов соединяются.",
                "По умолчанию функции в скриптах заменяются новыми.", "Копирование: textures/t.dds", "Готово.", "" },
                messages.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        }

        [Fact]
        public void Install_backs_up_a_game_file_before_it_is_replaced()
        {
            Window.Write(game, "gamedata/scripts/a.script", "old");
            Window.Write(addon, "gamedata/scripts/a.script", "new");
            using (MainForm form = Window.Open(game, Smg("[default]\nscripts = replace\n")))
            {
                // The form opened with backup saved as false; setting false first makes the
                // following true a real change, so the CheckedChanged handler runs whatever state
                // the form loaded.
                form.Get<System.Windows.Forms.CheckBox>("backup").Checked = false;
                form.Get<System.Windows.Forms.CheckBox>("backup").Checked = true;
                form.Press("button12");
                form.Messages("Готово.");
            }
            Assert.Equal("new", Game("scripts/a.script"));
            // The replaced game file is kept under the add-on folder, in backup with the same
            // gamedata path.
            Assert.Equal("old", File.ReadAllText(Path.Combine(addon, "backup/gamedata/scripts/a.script")));
        }

        [Theory]
        [InlineData("nothing chosen", "Сценарий недоступен.")]
        [InlineData("missing script", "Сценарий недоступен.")]
        [InlineData("missing game", "Папка игры недоступна.")]
        [InlineData("bad script", "Ошибка синтаксиса")]
        public void Install_reports_what_it_cannot_use(string fault, string expected)
        {
            Window.Write(addon, "gamedata/new.txt", "new");
            // The three inputs show the order of checks: with nothing chosen both paths are null
            // and the script message comes first; with "missing game" the script is the malformed
            // one, yet the game message comes first, so the folder is checked before the script is
            // parsed.
            string script = fault == "nothing chosen" ? null : fault == "missing script" ? addon + "/none.smg" : Smg("[\"a.txt\"]\n");
            using (MainForm form = Window.Open(fault == "nothing chosen" ? null : fault == "missing game" ? "/no/such/game" : game, script))
            {
                form.Press("button12");
                Assert.StartsWith(expected, form.Messages(expected));
            }
            // In every fault case no add-on file reaches the game.
            Assert.False(File.Exists(Path.Combine(game, "gamedata/new.txt")));
        }

        [Fact]
        public void Config_merge_keeps_the_game_order_lets_the_addon_win_and_adds_its_sections()
        {
            Window.Write(game, "gamedata/config/x.ltx", "; game a\n[a]\nk=1\n[b]\nk=2 ; game b\n[c]\nk=3\n");
            Window.Write(addon, "gamedata/config/x.ltx", "[x]\nn=0\n[b]\nk=20\nq=5\n[y]\nn=1\n[c]\nk=30\n");
            Window.Install(game, Smg("[default]\nconfigs = join\n"));
            // The game's order of sections stays; the add-on's new sections go just before its
            // next section the game also has, [x] before [b] and [y] before [c]; k=20 replaces k=2
            // but keeps the game's "; game b" comment, q=5 is added, and sections are parted by
            // one blank line.
            Assert.Equal("; game a\n[a]\nk=1\n\n[x]\nn=0\n\n[b]\nk=20; game b\nq=5\n\n[y]\nn=1\n\n[c]\nk=30\n", Game("config/x.ltx"));
        }

        [Fact]
        public void Config_merge_matches_sections_in_another_order_and_keys_up_to_their_first_equals()
        {
            Window.Write(game, "gamedata/config/x.ltx", "[a]\ncond = {=f} x, {=g} y\n[b]\nk=1\n");
            Window.Write(addon, "gamedata/config/x.ltx", "[b]\nk=2\n[a]\ncond = {=h} z\n");
            Window.Install(game, Smg("[default]\nconfigs = join\n"));
            // The key is "cond " up to the first "=", so the value's own "{=f}" does not split it,
            // and [a] stays first though the add-on lists [b] first.
            Assert.Equal("[a]\ncond = {=h} z\n\n[b]\nk=2\n", Game("config/x.ltx"));
        }

        [Fact]
        public void Config_merge_keeps_the_later_of_two_keys_in_every_section()
        {
            Window.Write(game, "gamedata/config/x.ltx", "[a]\nk=1\nk=2\n[b]\nv=1\nv=2\n");
            Window.Write(addon, "gamedata/config/x.ltx", "[c]\nz=1\n");
            Window.Install(game, Smg("[default]\nconfigs = join\n"));
            // The duplicates collapse even in [a] and [b], which the add-on never names.
            Assert.Equal("[a]\nk=2\n\n[b]\nv=2\n\n[c]\nz=1\n", Game("config/x.ltx"));
        }

        [Fact]
        public void Configs_follow_the_configs_default_and_scripts_the_scripts_default()
        {
            Window.Write(game, "gamedata/config/x.ltx", "[a]\nk=1\n");
            Window.Write(addon, "gamedata/config/x.ltx", "[b]\nk=2\n");
            Window.Write(game, "gamedata/scripts/a.script", "function keep_me()\nend\n");
            Window.Write(addon, "gamedata/scripts/a.script", "function added()\nend\n");
            Window.Install(game, Smg("[default]\nconfigs = replace\nscripts = join\n"));
            Assert.Equal("[b]\nk=2\n", Game("config/x.ltx"));
            // With configs = replace the add-on's file stands alone; with scripts = join the
            // add-on's new function follows the game's after one blank line, and the file ends
            // without a newline.
            Assert.Equal("function keep_me()\nend\n\nfunction added()\nend", Game("scripts/a.script"));
        }
    }
}
