#pragma warning disable 1591

namespace TalteTo
{
    public partial class CreateCredentailStoreWarning : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.info_label = new System.Windows.Forms.Label();
            this.ok_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // info_label
            // 
            this.info_label.Location = new System.Drawing.Point( 12, 9 );
            this.info_label.Name = "info_label";
            this.info_label.Size = new System.Drawing.Size( 440, 250 );
            this.info_label.TabIndex = 0;
            this.info_label.Text = "PrilaBex launches jobs on other hosts with accounts kept in a Credential store. " +
                "The store holds the accounts and their passwords, encrypted with the store's own keys; " +
                "the hosts accept the store's public key.\r\n\r\n" +
                "Create a store on the Credential Store tab, under \"Create a Credential Store\":\r\n\r\n" +
                "Location - the Registry (this user's settings), Removable media (CredentialStore.xml " +
                "on the drive, so the store goes where the drive goes) or Hard drive (CredentialStore.xml " +
                "in the folder you choose).\r\n\r\n" +
                "Encryption - the Windows ProtectData API (only this user on this machine can read the " +
                "keys), a symmetric key derived from the password (readable on any machine with the " +
                "password), or no encryption.\r\n\r\n" +
                "Password - protect the private key with a password, asked for at login, or no password.\r\n\r\n" +
                "Then press \"Create Credential Store\" and add the accounts. An existing store is opened " +
                "with \"Select\" under Location.";
            // 
            // ok_button
            // 
            this.ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ok_button.Location = new System.Drawing.Point( 377, 266 );
            this.ok_button.Name = "ok_button";
            this.ok_button.Size = new System.Drawing.Size( 75, 23 );
            this.ok_button.TabIndex = 1;
            this.ok_button.Text = "OK";
            this.ok_button.UseVisualStyleBackColor = true;
            // 
            // CreateCredentailStoreWarning
            // 
            this.AcceptButton = this.ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ok_button;
            this.ClientSize = new System.Drawing.Size( 464, 301 );
            this.Controls.Add( this.ok_button );
            this.Controls.Add( this.info_label );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateCredentailStoreWarning";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Create a Credential Store";
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        #endregion
    }
}

#pragma warning restore 1591
