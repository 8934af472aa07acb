using System;
using System.Windows.Forms;

namespace TalteTo
{
	/// <summary>
	/// Shows the location, encryption and password choice of a Credential store about to be
	/// created; the caller fills the public controls and creates the store on OK.
	/// </summary>
	public partial class CredentialStoreInfo : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label prompt_label;
		private System.Windows.Forms.Label location_label;
		public System.Windows.Forms.TextBox location_textBox;
		private System.Windows.Forms.Label encryption_label;
		public System.Windows.Forms.TextBox encryption_textBox;
		public System.Windows.Forms.Label password_label;
		private System.Windows.Forms.Button ok_button;
		private System.Windows.Forms.Button cancel_button;

		public CredentialStoreInfo()
		{
			InitializeComponent();
		}
	}
}
