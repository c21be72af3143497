/*
 * A modal dialog built in code, with a picture, a text box and two buttons. Its DialogResult is
 * set by a button, by a one-shot timer or from outside through Dismiss, and the caller reads
 * CaptchaValue after ShowDialog returns.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ViperClient
{
	/// <summary>
	/// Asks for the code in the server's picture. OK gives the code; when its minutes run out it
	/// closes as Cancel; Dismiss closes it as Abort.
	/// </summary>
	public class Captcha : Form
	{
		private TextBox m_Code = new TextBox();
		private Timer m_Timer = new Timer();

		public Captcha(byte[] ImageData, int Minutes)
		{
			Text = "Viper - please enter the code";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(300, 140);
			PictureBox Picture = new PictureBox { Image = Image.FromStream(new MemoryStream(ImageData)), Bounds = new Rectangle(10, 10, 280, 60), SizeMode = PictureBoxSizeMode.CenterImage };
			m_Code.Bounds = new Rectangle(10, 78, 280, 20);
			Button OK = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(130, 106, 75, 23) };
			Button Cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(215, 106, 75, 23) };
			Controls.AddRange(new Control[] { Picture, m_Code, OK, Cancel });
			AcceptButton = OK;
			CancelButton = Cancel;
			// Minutes are converted to milliseconds, so 5 gives 300000; zero or a negative value
			// gives 1 ms, which closes the dialog almost at once.
			m_Timer.Interval = Math.Max(1, Minutes * 60000);
			// Stopping the timer first keeps the tick from firing again, and setting DialogResult
			// on a modal form closes it.
			m_Timer.Tick += (s, e) => { m_Timer.Stop(); DialogResult = DialogResult.Cancel; };
			m_Timer.Start();
		}

		public string CaptchaValue
		{
			get { return m_Code.Text; }
		}

		public void Dismiss()
		{
			// Abort is set only while the dialog is shown.
			if (Visible)
				DialogResult = DialogResult.Abort;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_Timer.Dispose();
			base.Dispose(disposing);
		}
	}
}
