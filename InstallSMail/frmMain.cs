/*
 * The main dialog: names the product, tells whether earlier versions are installed, and on
 * Install starts InstallSilent.exe from beside this program with the log folder as its argument.
 * While Outlook runs, a message asks the user to close it and the dialog stays open; otherwise the
 * dialog closes with the result of the silent run (OK, Cancel or Abort). Cancel closes it with
 * Cancel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace InstallSMail
{
	public class frmMain : Form
	{
		public frmMain(string productName)
		{
			Text = productName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(520, 150);

			var sPreVersions = InternalFunctions.FindInstalledPreVersions();
			var lblInfo = new Label
			{
				Location = new Point(12, 12),
				Size = new Size(496, 84),
				Text = productName + "\n\n" + (sPreVersions == ""
					? "Es wurden keine früheren Versionen gefunden."
					: "Frühere Versionen wurden gefunden (" + sPreVersions + "); sie werden vor der Installation entfernt.")
			};
			var btnInstall = new Button { Text = "Installieren", Location = new Point(322, 110), Size = new Size(90, 28) };
			var btnCancel = new Button { Text = "Abbrechen", Location = new Point(418, 110), Size = new Size(90, 28), DialogResult = DialogResult.Cancel };
			btnInstall.Click += Install;
			Controls.AddRange(new Control[] { lblInfo, btnInstall, btnCancel });
			AcceptButton = btnInstall;
			CancelButton = btnCancel;
		}

		/// <summary>
		/// The folder of this program's log (the temp folder), where the silent run logs too; empty
		/// when no log is open.
		/// </summary>
		internal static string LogFolder()
		{
			var sTracePathname = Trace.GetTracePathname();
			return sTracePathname == "" ? "" : Path.GetDirectoryName(sTracePathname);
		}

		private void Install(object sender, EventArgs e)
		{
			if (!InternalFunctions.IsOutlook32NotRunning())
			{
				MessageBox.Show(this, "Outlook läuft noch. Bitte schließen Sie Outlook und klicken Sie dann erneut auf Installieren.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// A backslash before the closing quote would escape it, so a trailing one is doubled.
			var sLogFolder = LogFolder();
			var sArgs = "\"" + (sLogFolder.EndsWith(@"\") ? sLogFolder + @"\" : sLogFolder) + "\"";
			DialogResult = InternalFunctions.StartProcess(Path.Combine(Application.StartupPath, "InstallSilent.exe"), sArgs);
		}
	}
}
