using System.Windows.Forms;

// TEMPORARY placeholders for the five dialogs of issue 9, written on another branch as
// <Name>.cs + <Name>.Designer.cs: delete this file when those are merged.
namespace TalteTo
{
    public class CreateCredentailStoreWarning : Form { }
    public class UsernameAndPassword : Form { public string UserName = "", Password = ""; }
    public class CredentialsPassword : Form { public string Password = ""; }
    public class SelectLocation : Form { public bool UseRegistry = true; public string FileName = ""; }
    public class CredentialStoreInfo : Form
    {
        public TextBox location_textBox = new TextBox(), encryption_textBox = new TextBox();
        public Label password_label = new Label();
    }
}
