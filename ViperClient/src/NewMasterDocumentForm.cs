/*
 * Modal dialog that shows a document name read-only and asks for a category. On load the list is
 * filled with the DocumentCategory enum names, and each selection stores the chosen index in the
 * public Category field. Done starts disabled and is enabled only after a choice; it closes the
 * dialog with OK so the caller can read Category.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using RemotingTypes;

namespace ViperClient
{
	/// <summary>
	/// Summary description for NewMasterDocumentForm.
	/// </summary>
	public class NewMasterDocumentForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboCategories;
		private System.Windows.Forms.Button buttonDone;
		public RemotingTypes.DocumentCategory Category;
		private System.Windows.Forms.TextBox textboxDocument;
		private System.Windows.Forms.Label label2;
		private string DocumentName;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public NewMasterDocumentForm(string DocumentName)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.DocumentName = DocumentName;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.comboCategories = new System.Windows.Forms.ComboBox();
			this.buttonDone = new System.Windows.Forms.Button();
			this.textboxDocument = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(5, 64);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(210, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Please select a category for this document:";
			// 
			// comboCategories
			// 
			this.comboCategories.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboCategories.Location = new System.Drawing.Point(249, 61);
			this.comboCategories.Name = "comboCategories";
			this.comboCategories.Size = new System.Drawing.Size(183, 21);
			this.comboCategories.TabIndex = 1;
			this.comboCategories.SelectedIndexChanged += new System.EventHandler(this.comboCategories_SelectedIndexChanged);
			// 
			// buttonDone
			// 
			this.buttonDone.Enabled = false;
			this.buttonDone.Location = new System.Drawing.Point(357, 108);
			this.buttonDone.Name = "buttonDone";
			this.buttonDone.Size = new System.Drawing.Size(75, 23);
			this.buttonDone.TabIndex = 2;
			this.buttonDone.Text = "Done";
			this.buttonDone.Click += new System.EventHandler(this.buttonDone_Click);
			// 
			// textboxDocument
			// 
			this.textboxDocument.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textboxDocument.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.textboxDocument.Location = new System.Drawing.Point(8, 8);
			this.textboxDocument.Multiline = true;
			this.textboxDocument.Name = "textboxDocument";
			this.textboxDocument.ReadOnly = true;
			this.textboxDocument.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textboxDocument.Size = new System.Drawing.Size(424, 47);
			this.textboxDocument.TabIndex = 4;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.ForeColor = System.Drawing.Color.Red;
			this.label2.Location = new System.Drawing.Point(5, 96);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(316, 26);
			this.label2.TabIndex = 5;
			this.label2.Text = "Please note: Selecting the appropriate category for your essay will\r\n" +
			"increase the accuracy of your scan.";
			// 
			// NewMasterDocumentForm
			// 
			this.AcceptButton = this.buttonDone;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(444, 143);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textboxDocument);
			this.Controls.Add(this.buttonDone);
			this.Controls.Add(this.comboCategories);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewMasterDocumentForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Viper - document properties";
			this.Load += new System.EventHandler(this.NewMasterDocumentForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void NewMasterDocumentForm_Load(object sender, System.EventArgs e)
		{
			foreach(string sName in Enum.GetNames(typeof(RemotingTypes.DocumentCategory)))
				this.comboCategories.Items.Add(sName);
			this.textboxDocument.Text = this.DocumentName;
		}

		private void comboCategories_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Casting the index to the enum gives the matching value only while the values run 0,
			// 1, 2… in order, since Enum.GetNames lists names sorted by value.
			this.Category = (RemotingTypes.DocumentCategory)this.comboCategories.SelectedIndex;
			this.buttonDone.Enabled = true;
		}

		private void buttonDone_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult on a modal form closes it.
			this.DialogResult = DialogResult.OK;
		}
	}
}
