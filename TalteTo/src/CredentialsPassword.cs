using System;
using System.Windows.Forms;

namespace TalteTo
{
	/// <summary>
	/// Asks for the password of a password-protected Credential store.
	/// </summary>
	public partial class CredentialsPassword : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label password_label;
		private System.Windows.Forms.TextBox password_textBox;
		private System.Windows.Forms.Button ok_button;
		private System.Windows.Forms.Button cancel_button;

		public CredentialsPassword()
		{
			InitializeComponent();
		}

		public string Password
		{
			get { return password_textBox.Text; }
		}
	}
}
