/*
 * Starts the Windows Forms message loop with the main form, using visual styles.
 */
using System;
using System.Windows.Forms;

namespace Stalkers_mod_glue {
	static class Program {
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
		}
	}
}
