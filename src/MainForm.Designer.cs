namespace Stalkers_mod_glue {
	partial class MainForm {
		/// <summary>
		/// Holds the timer and the dialogs, which are not controls of the form.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.stalker_path = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.script_path = new System.Windows.Forms.TextBox();
			this.button2 = new System.Windows.Forms.Button();
			this.backup = new System.Windows.Forms.CheckBox();
			this.button11 = new System.Windows.Forms.Button();
			this.button12 = new System.Windows.Forms.Button();
			this.messages = new System.Windows.Forms.TextBox();
			this.timer_debug = new System.Windows.Forms.Timer(this.components);
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(460, 18);
			this.label1.Text = "Папка игры:";
			// 
			// stalker_path
			// 
			this.stalker_path.Location = new System.Drawing.Point(12, 30);
			this.stalker_path.Name = "stalker_path";
			this.stalker_path.Size = new System.Drawing.Size(420, 20);
			this.stalker_path.TextChanged += new System.EventHandler(this.StalkerPathChanged);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(438, 28);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(34, 23);
			this.button1.Text = "...";
			this.button1.Click += new System.EventHandler(this.Button1Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 57);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(460, 18);
			this.label2.Text = "Сценарий дополнения (.smg):";
			// 
			// script_path
			// 
			this.script_path.Location = new System.Drawing.Point(12, 78);
			this.script_path.Name = "script_path";
			this.script_path.Size = new System.Drawing.Size(420, 20);
			this.script_path.TextChanged += new System.EventHandler(this.ScriptPathChanged);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(438, 76);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(34, 23);
			this.button2.Text = "...";
			this.button2.Click += new System.EventHandler(this.Button2Click);
			// 
			// backup
			// 
			this.backup.Location = new System.Drawing.Point(12, 106);
			this.backup.Name = "backup";
			this.backup.Size = new System.Drawing.Size(460, 20);
			this.backup.Text = "Сохранять копии заменяемых файлов";
			this.backup.CheckedChanged += new System.EventHandler(this.BackupChanged);
			// 
			// button11
			// 
			this.button11.Location = new System.Drawing.Point(12, 134);
			this.button11.Name = "button11";
			this.button11.Size = new System.Drawing.Size(226, 28);
			this.button11.Text = "Запустить игру";
			this.button11.Click += new System.EventHandler(this.Button11Click);
			// 
			// button12
			// 
			this.button12.Location = new System.Drawing.Point(246, 134);
			this.button12.Name = "button12";
			this.button12.Size = new System.Drawing.Size(226, 28);
			this.button12.Text = "Установить дополнение";
			this.button12.Click += new System.EventHandler(this.Button12Click);
			// 
			// messages
			// 
			this.messages.Location = new System.Drawing.Point(12, 170);
			this.messages.Multiline = true;
			this.messages.Name = "messages";
			this.messages.ReadOnly = true;
			this.messages.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.messages.Size = new System.Drawing.Size(460, 180);
			// 
			// timer_debug
			// 
			this.timer_debug.Enabled = true;
			this.timer_debug.Interval = 2000;
			this.timer_debug.Tick += new System.EventHandler(this.Timer_DebugTick);
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = "Сценарии дополнений (*.smg)|*.smg";
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size(484, 362);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.stalker_path);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.script_path);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.backup);
			this.Controls.Add(this.button11);
			this.Controls.Add(this.button12);
			this.Controls.Add(this.messages);
			this.Name = "MainForm";
			this.Text = "Установка дополнения";
			this.Shown += new System.EventHandler(this.MainFormShown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox stalker_path;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox script_path;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.CheckBox backup;
		private System.Windows.Forms.Button button11;
		private System.Windows.Forms.Button button12;
		private System.Windows.Forms.TextBox messages;
		private System.Windows.Forms.Timer timer_debug;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
	}
}
