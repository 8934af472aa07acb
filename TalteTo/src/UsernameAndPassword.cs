using System;
using System.Windows.Forms;

namespace TalteTo
{
	/// <summary>
	/// Asks for the account and password a job is launched with when the Credential store holds
	/// no account. The caller uses them for this launch only and does not save them.
	/// </summary>
	public partial class UsernameAndPassword : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label prompt_label;
		private System.Windows.Forms.Label account_label;
		private System.Windows.Forms.TextBox account_textBox;
		private System.Windows.Forms.Label password_label;
		private System.Windows.Forms.TextBox password_textBox;
		private System.Windows.Forms.Button ok_button;
		private System.Windows.Forms.Button cancel_button;

		public UsernameAndPassword()
		{
			InitializeComponent();
		}

		public string UserName
		{
			get { return account_textBox.Text; }
		}

		public string Password
		{
			get { return password_textBox.Text; }
		}
	}
}
