using System;
using System.Windows.Forms;

namespace TalteTo
{
	/// <summary>
	/// Explains the Credential store and the options to create one. Shown at startup when there
	/// is no store (the options are highlighted on the Credential Store tab behind it) and by the
	/// help button of those options, which sets its own title.
	/// </summary>
	public partial class CreateCredentailStoreWarning : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label info_label;
		private System.Windows.Forms.Button ok_button;

		public CreateCredentailStoreWarning()
		{
			InitializeComponent();
		}
	}
}
