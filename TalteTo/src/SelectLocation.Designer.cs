#pragma warning disable 1591

namespace TalteTo
{
    public partial class SelectLocation : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.registry_radioButton = new System.Windows.Forms.RadioButton();
            this.file_radioButton = new System.Windows.Forms.RadioButton();
            this.file_textBox = new System.Windows.Forms.TextBox();
            this.browse_button = new System.Windows.Forms.Button();
            this.ok_button = new System.Windows.Forms.Button();
            this.cancel_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // registry_radioButton
            // 
            this.registry_radioButton.AutoSize = true;
            this.registry_radioButton.Checked = true;
            this.registry_radioButton.Location = new System.Drawing.Point( 12, 12 );
            this.registry_radioButton.Name = "registry_radioButton";
            this.registry_radioButton.Size = new System.Drawing.Size( 115, 17 );
            this.registry_radioButton.TabIndex = 0;
            this.registry_radioButton.TabStop = true;
            this.registry_radioButton.Text = "Windows Registry";
            this.registry_radioButton.UseVisualStyleBackColor = true;
            // 
            // file_radioButton
            // 
            this.file_radioButton.AutoSize = true;
            this.file_radioButton.Location = new System.Drawing.Point( 12, 35 );
            this.file_radioButton.Name = "file_radioButton";
            this.file_radioButton.Size = new System.Drawing.Size( 41, 17 );
            this.file_radioButton.TabIndex = 1;
            this.file_radioButton.Text = "File";
            this.file_radioButton.UseVisualStyleBackColor = true;
            // 
            // file_textBox
            // 
            this.file_textBox.Location = new System.Drawing.Point( 30, 58 );
            this.file_textBox.Name = "file_textBox";
            this.file_textBox.Size = new System.Drawing.Size( 255, 20 );
            this.file_textBox.TabIndex = 2;
            // 
            // browse_button
            // 
            this.browse_button.Location = new System.Drawing.Point( 291, 56 );
            this.browse_button.Name = "browse_button";
            this.browse_button.Size = new System.Drawing.Size( 26, 23 );
            this.browse_button.TabIndex = 3;
            this.browse_button.Text = "...";
            this.browse_button.UseVisualStyleBackColor = true;
            this.browse_button.Click += new System.EventHandler(this.browse_button_Click);
            // 
            // ok_button
            // 
            this.ok_button.Location = new System.Drawing.Point( 161, 92 );
            this.ok_button.Name = "ok_button";
            this.ok_button.Size = new System.Drawing.Size( 75, 23 );
            this.ok_button.TabIndex = 4;
            this.ok_button.Text = "OK";
            this.ok_button.UseVisualStyleBackColor = true;
            this.ok_button.Click += new System.EventHandler(this.ok_button_Click);
            // 
            // cancel_button
            // 
            this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_button.Location = new System.Drawing.Point( 242, 92 );
            this.cancel_button.Name = "cancel_button";
            this.cancel_button.Size = new System.Drawing.Size( 75, 23 );
            this.cancel_button.TabIndex = 5;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.UseVisualStyleBackColor = true;
            // 
            // SelectLocation
            // 
            this.AcceptButton = this.ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel_button;
            this.ClientSize = new System.Drawing.Size( 331, 127 );
            this.Controls.Add( this.cancel_button );
            this.Controls.Add( this.ok_button );
            this.Controls.Add( this.browse_button );
            this.Controls.Add( this.file_textBox );
            this.Controls.Add( this.file_radioButton );
            this.Controls.Add( this.registry_radioButton );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectLocation";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select the Credential Store";
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        #endregion
    }
}

#pragma warning restore 1591
