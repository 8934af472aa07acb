#pragma warning disable 1591

namespace TalteTo
{
    public partial class CredentialsPassword : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.password_label = new System.Windows.Forms.Label();
            this.password_textBox = new System.Windows.Forms.TextBox();
            this.ok_button = new System.Windows.Forms.Button();
            this.cancel_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // password_label
            // 
            this.password_label.AutoSize = true;
            this.password_label.Location = new System.Drawing.Point( 12, 15 );
            this.password_label.Name = "password_label";
            this.password_label.Size = new System.Drawing.Size( 167, 13 );
            this.password_label.TabIndex = 0;
            this.password_label.Text = "Credential store password";
            // 
            // password_textBox
            // 
            this.password_textBox.Location = new System.Drawing.Point( 15, 34 );
            this.password_textBox.Name = "password_textBox";
            this.password_textBox.PasswordChar = '*';
            this.password_textBox.Size = new System.Drawing.Size( 235, 20 );
            this.password_textBox.TabIndex = 1;
            // 
            // ok_button
            // 
            this.ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ok_button.Location = new System.Drawing.Point( 94, 66 );
            this.ok_button.Name = "ok_button";
            this.ok_button.Size = new System.Drawing.Size( 75, 23 );
            this.ok_button.TabIndex = 2;
            this.ok_button.Text = "OK";
            this.ok_button.UseVisualStyleBackColor = true;
            // 
            // cancel_button
            // 
            this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_button.Location = new System.Drawing.Point( 175, 66 );
            this.cancel_button.Name = "cancel_button";
            this.cancel_button.Size = new System.Drawing.Size( 75, 23 );
            this.cancel_button.TabIndex = 3;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.UseVisualStyleBackColor = true;
            // 
            // CredentialsPassword
            // 
            this.AcceptButton = this.ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel_button;
            this.ClientSize = new System.Drawing.Size( 264, 101 );
            this.Controls.Add( this.cancel_button );
            this.Controls.Add( this.ok_button );
            this.Controls.Add( this.password_textBox );
            this.Controls.Add( this.password_label );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CredentialsPassword";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Credential Store Login";
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        #endregion
    }
}

#pragma warning restore 1591
