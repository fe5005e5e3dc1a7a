using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The main window keeps its settings in one static field and one file, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Stalkers_mod_glue.Tests
{
    /// <summary>
    /// Opens the main window as Program.Main does, with the settings a test saved, and works it as a user would.
    /// </summary>
    static class Window
    {
        /// <summary>
        /// Mono's registry for the whole run; it is read once, on the first look-up.
        /// </summary>
        public static readonly string Registry = Temp();

        static Window()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
        }

        public static string Temp()
        {
            string dir = Path.Combine(Path.GetTempPath(), "glue-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes a file, making its folders; the text's lines end as written.
        /// </summary>
        public static string Write(string dir, string name, string text)
        {
            string file = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        public static MainForm Open(string path, string script, bool backup = false)
        {
            new Settings { path = path, script = script, backup = backup }.Save();
            var form = new MainForm();
            // Runs after the window's own Shown handler, which loads the settings.
            bool shown = false;
            form.Shown += (sender, e) => shown = true;
            form.Show();
            Pump(() => shown, 5);
            return form;
        }

        public static T Get<T>(this MainForm form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, false).Single();
        }

        public static void Press(this MainForm form, string button)
        {
            form.Get<Button>(button).PerformClick();
        }

        /// <summary>
        /// The message box once the timer has shown a text holding expected, or after ten seconds.
        /// </summary>
        public static string Messages(this MainForm form, string expected)
        {
            Pump(() => form.Get<TextBox>("messages").Text.Contains(expected), 10);
            return form.Get<TextBox>("messages").Text;
        }

        /// <summary>
        /// Installs the add-on of script into the game folder through the install button, and waits for its end.
        /// </summary>
        public static string Install(string game, string script, bool backup = false)
        {
            using (MainForm form = Open(game, script, backup))
            {
                form.Press("button12");
                return form.Messages("Готово.");
            }
        }

        /// <summary>
        /// Answers the next dialog with act, while the press that opens it waits; whatever is still open later is closed.
        /// </summary>
        public static void Answer(Action<Form> act)
        {
            int ticks = 0;
            var timer = new System.Windows.Forms.Timer { Interval = 500 };
            timer.Tick += (sender, e) =>
            {
                Form[] dialogs = Application.OpenForms.Cast<Form>().Where(f => !(f is MainForm)).Reverse().ToArray();
                if (dialogs.Length == 0)
                {
                    if (ticks > 0) timer.Stop();
                    return;
                }
                // Later, so that a message box that act opens does not hold up the ticks.
                if (++ticks == 1) dialogs[0].BeginInvoke(act, dialogs[0]);
                else if (ticks > 4)
                {
                    timer.Stop();
                    foreach (Form dialog in dialogs) dialog.Close();
                }
            };
            timer.Start();
        }

        public static void Pump(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
