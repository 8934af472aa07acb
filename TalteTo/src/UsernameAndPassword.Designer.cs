#pragma warning disable 1591

namespace TalteTo
{
    public partial class UsernameAndPassword : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.prompt_label = new System.Windows.Forms.Label();
            this.account_label = new System.Windows.Forms.Label();
            this.account_textBox = new System.Windows.Forms.TextBox();
            this.password_label = new System.Windows.Forms.Label();
            this.password_textBox = new System.Windows.Forms.TextBox();
            this.ok_button = new System.Windows.Forms.Button();
            this.cancel_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // prompt_label
            // 
            this.prompt_label.Location = new System.Drawing.Point( 12, 9 );
            this.prompt_label.Name = "prompt_label";
            this.prompt_label.Size = new System.Drawing.Size( 280, 30 );
            this.prompt_label.TabIndex = 0;
            this.prompt_label.Text = "The Credential store has no accounts.\r\nEnter the account to launch the job with:";
            // 
            // account_label
            // 
            this.account_label.AutoSize = true;
            this.account_label.Location = new System.Drawing.Point( 12, 48 );
            this.account_label.Name = "account_label";
            this.account_label.Size = new System.Drawing.Size( 47, 13 );
            this.account_label.TabIndex = 1;
            this.account_label.Text = "Account";
            // 
            // account_textBox
            // 
            this.account_textBox.Location = new System.Drawing.Point( 82, 45 );
            this.account_textBox.Name = "account_textBox";
            this.account_textBox.Size = new System.Drawing.Size( 210, 20 );
            this.account_textBox.TabIndex = 2;
            // 
            // password_label
            // 
            this.password_label.AutoSize = true;
            this.password_label.Location = new System.Drawing.Point( 12, 74 );
            this.password_label.Name = "password_label";
            this.password_label.Size = new System.Drawing.Size( 53, 13 );
            this.password_label.TabIndex = 3;
            this.password_label.Text = "Password";
            // 
            // password_textBox
            // 
            this.password_textBox.Location = new System.Drawing.Point( 82, 71 );
            this.password_textBox.Name = "password_textBox";
            this.password_textBox.PasswordChar = '*';
            this.password_textBox.Size = new System.Drawing.Size( 210, 20 );
            this.password_textBox.TabIndex = 4;
            // 
            // ok_button
            // 
            this.ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ok_button.Location = new System.Drawing.Point( 136, 103 );
            this.ok_button.Name = "ok_button";
            this.ok_button.Size = new System.Drawing.Size( 75, 23 );
            this.ok_button.TabIndex = 5;
            this.ok_button.Text = "OK";
            this.ok_button.UseVisualStyleBackColor = true;
            // 
            // cancel_button
            // 
            this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_button.Location = new System.Drawing.Point( 217, 103 );
            this.cancel_button.Name = "cancel_button";
            this.cancel_button.Size = new System.Drawing.Size( 75, 23 );
            this.cancel_button.TabIndex = 6;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.UseVisualStyleBackColor = true;
            // 
            // UsernameAndPassword
            // 
            this.AcceptButton = this.ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel_button;
            this.ClientSize = new System.Drawing.Size( 306, 138 );
            this.Controls.Add( this.cancel_button );
            this.Controls.Add( this.ok_button );
            this.Controls.Add( this.password_textBox );
            this.Controls.Add( this.password_label );
            this.Controls.Add( this.account_textBox );
            this.Controls.Add( this.account_label );
            this.Controls.Add( this.prompt_label );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UsernameAndPassword";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Account and Password";
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        #endregion
    }
}

#pragma warning restore 1591
