/*
 * The closing dialog: names the product and shows the closing text with an OK button. After a
 * failed installation (code 8) it also shows the three logs in the log folder, and, as the closing
 * text says, deletes them once it is closed; its own log is ended first, so it can go too.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace InstallSMail
{
	public class Finish : Form
	{
		private readonly string[] asLogs = new string[0];

		public Finish(string productName, string closing, int code)
		{
			Text = productName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;

			var lblClosing = new Label { Location = new Point(12, 12), Width = 536, Text = closing };
			lblClosing.Height = lblClosing.GetPreferredSize(new Size(536, 0)).Height;
			var btnOk = new Button { Text = "OK", Size = new Size(90, 28), DialogResult = DialogResult.OK };
			Controls.AddRange(new Control[] { lblClosing, btnOk });
			AcceptButton = btnOk;
			var iBottom = lblClosing.Bottom;

			if (code == 8)
			{
				var sLogFolder = frmMain.LogFolder();
				asLogs = new[] { "1v3", "2v3", "3v3" }.Select(s => Path.Combine(sLogFolder, "TORRIVO_Inst_" + s + ".log")).ToArray();
				var sbLogs = new StringBuilder();
				foreach (var sLog in asLogs.Where(File.Exists))
				{
					// The installer's own log is still open for writing.
					using (var reader = new StreamReader(new FileStream(sLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					{
						sbLogs.AppendLine("===== " + sLog + " =====").AppendLine(reader.ReadToEnd());
					}
				}

				var txtLogs = new TextBox
				{
					Location = new Point(12, iBottom + 12), Size = new Size(536, 300), Multiline = true, ReadOnly = true,
					ScrollBars = ScrollBars.Both, WordWrap = false, Text = sbLogs.ToString()
				};
				Controls.Add(txtLogs);
				iBottom = txtLogs.Bottom;
			}

			btnOk.Location = new Point(458, iBottom + 12);
			ClientSize = new Size(560, btnOk.Bottom + 12);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			if (asLogs.Length > 0)
			{
				Trace.Off();
				foreach (var sLog in asLogs)
				{
					File.Delete(sLog);
				}
			}
		}
	}
}
