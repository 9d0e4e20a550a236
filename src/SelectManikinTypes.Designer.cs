namespace ResusciAnneWirelessSkillReporter
{
    partial class SelectManikinTypes
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.manikinsListBox = new System.Windows.Forms.ListBox();
            this.useManikinsCheckBox = new System.Windows.Forms.CheckBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // manikinsListBox
            // 
            this.manikinsListBox.Location = new System.Drawing.Point(12, 12);
            this.manikinsListBox.Name = "manikinsListBox";
            this.manikinsListBox.Size = new System.Drawing.Size(360, 160);
            // 
            // useManikinsCheckBox
            // 
            this.useManikinsCheckBox.AutoSize = true;
            this.useManikinsCheckBox.Location = new System.Drawing.Point(12, 184);
            this.useManikinsCheckBox.Name = "useManikinsCheckBox";
            this.useManikinsCheckBox.Text = "Identify and name the manikins before the session";
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(216, 216);
            this.okButton.Name = "okButton";
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(297, 216);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Text = "Cancel";
            // 
            // SelectManikinTypes
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(384, 251);
            this.Controls.Add(this.manikinsListBox);
            this.Controls.Add(this.useManikinsCheckBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SelectManikinTypes";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Connected manikins";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListBox manikinsListBox;
        private System.Windows.Forms.CheckBox useManikinsCheckBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
    }
}
