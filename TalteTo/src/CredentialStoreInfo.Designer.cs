#pragma warning disable 1591

namespace TalteTo
{
    public partial class CredentialStoreInfo : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.prompt_label = new System.Windows.Forms.Label();
            this.location_label = new System.Windows.Forms.Label();
            this.location_textBox = new System.Windows.Forms.TextBox();
            this.encryption_label = new System.Windows.Forms.Label();
            this.encryption_textBox = new System.Windows.Forms.TextBox();
            this.password_label = new System.Windows.Forms.Label();
            this.ok_button = new System.Windows.Forms.Button();
            this.cancel_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // prompt_label
            // 
            this.prompt_label.AutoSize = true;
            this.prompt_label.Location = new System.Drawing.Point( 12, 9 );
            this.prompt_label.Name = "prompt_label";
            this.prompt_label.Size = new System.Drawing.Size( 290, 13 );
            this.prompt_label.TabIndex = 0;
            this.prompt_label.Text = "A new Credential store will be created with these settings:";
            // 
            // location_label
            // 
            this.location_label.AutoSize = true;
            this.location_label.Location = new System.Drawing.Point( 12, 38 );
            this.location_label.Name = "location_label";
            this.location_label.Size = new System.Drawing.Size( 48, 13 );
            this.location_label.TabIndex = 1;
            this.location_label.Text = "Location";
            // 
            // location_textBox
            // 
            this.location_textBox.Location = new System.Drawing.Point( 80, 35 );
            this.location_textBox.Name = "location_textBox";
            this.location_textBox.ReadOnly = true;
            this.location_textBox.Size = new System.Drawing.Size( 300, 20 );
            this.location_textBox.TabStop = false;
            this.location_textBox.TabIndex = 2;
            // 
            // encryption_label
            // 
            this.encryption_label.AutoSize = true;
            this.encryption_label.Location = new System.Drawing.Point( 12, 64 );
            this.encryption_label.Name = "encryption_label";
            this.encryption_label.Size = new System.Drawing.Size( 57, 13 );
            this.encryption_label.TabIndex = 3;
            this.encryption_label.Text = "Encryption";
            // 
            // encryption_textBox
            // 
            this.encryption_textBox.Location = new System.Drawing.Point( 80, 61 );
            this.encryption_textBox.Name = "encryption_textBox";
            this.encryption_textBox.ReadOnly = true;
            this.encryption_textBox.Size = new System.Drawing.Size( 300, 20 );
            this.encryption_textBox.TabStop = false;
            this.encryption_textBox.TabIndex = 4;
            // 
            // password_label
            // 
            this.password_label.AutoSize = true;
            this.password_label.Location = new System.Drawing.Point( 77, 90 );
            this.password_label.Name = "password_label";
            this.password_label.Size = new System.Drawing.Size( 66, 13 );
            this.password_label.TabIndex = 5;
            this.password_label.Text = "No password";
            // 
            // ok_button
            // 
            this.ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ok_button.Location = new System.Drawing.Point( 224, 118 );
            this.ok_button.Name = "ok_button";
            this.ok_button.Size = new System.Drawing.Size( 75, 23 );
            this.ok_button.TabIndex = 6;
            this.ok_button.Text = "OK";
            this.ok_button.UseVisualStyleBackColor = true;
            // 
            // cancel_button
            // 
            this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_button.Location = new System.Drawing.Point( 305, 118 );
            this.cancel_button.Name = "cancel_button";
            this.cancel_button.Size = new System.Drawing.Size( 75, 23 );
            this.cancel_button.TabIndex = 7;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.UseVisualStyleBackColor = true;
            // 
            // CredentialStoreInfo
            // 
            this.AcceptButton = this.ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel_button;
            this.ClientSize = new System.Drawing.Size( 394, 153 );
            this.Controls.Add( this.cancel_button );
            this.Controls.Add( this.ok_button );
            this.Controls.Add( this.password_label );
            this.Controls.Add( this.encryption_textBox );
            this.Controls.Add( this.encryption_label );
            this.Controls.Add( this.location_textBox );
            this.Controls.Add( this.location_label );
            this.Controls.Add( this.prompt_label );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CredentialStoreInfo";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Confirm the new Credential Store";
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        #endregion
    }
}

#pragma warning restore 1591
