using System;
using System.IO;
using System.Windows.Forms;

namespace TalteTo
{
	/// <summary>
	/// Picks an existing Credential store: the one in the Windows Registry or a store file.
	/// </summary>
	public partial class SelectLocation : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RadioButton registry_radioButton;
		private System.Windows.Forms.RadioButton file_radioButton;
		private System.Windows.Forms.TextBox file_textBox;
		private System.Windows.Forms.Button browse_button;
		private System.Windows.Forms.Button ok_button;
		private System.Windows.Forms.Button cancel_button;

		public SelectLocation()
		{
			InitializeComponent();
		}

		public bool UseRegistry
		{
			get { return registry_radioButton.Checked; }
		}

		public string FileName
		{
			get { return file_textBox.Text.Trim(); }
		}

		private void browse_button_Click( object sender, System.EventArgs e )
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Credential store files (*.xml)|*.xml|All files (*.*)|*.*";
			if ( file_textBox.Text.Length > 0 )
			{
				dlg.FileName = file_textBox.Text;
			}
			if ( dlg.ShowDialog() == DialogResult.OK )
			{
				file_textBox.Text = dlg.FileName;
				file_radioButton.Checked = true;
			}
		}

		private void ok_button_Click( object sender, System.EventArgs e )
		{
			// A file store must name an existing file; the dialog stays open until it does. The
			// button has no DialogResult of its own, since Mono closes the dialog on one.
			if ( file_radioButton.Checked && !File.Exists( FileName ) )
			{
				MessageBox.Show( "Please select an existing Credential store file.", "Incomplete information" );
				file_textBox.Focus();
			}
			else
			{
				this.DialogResult = DialogResult.OK;
			}
		}
	}
}
