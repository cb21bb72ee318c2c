namespace AmtronUpdater
{
    partial class MainForm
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.AmtronPinLabel = new System.Windows.Forms.Label();
            this.AmtronPinTextBox = new System.Windows.Forms.TextBox();
            this.StartButton = new System.Windows.Forms.Button();
            this.HelpButton = new System.Windows.Forms.Button();
            this.StatusBar = new System.Windows.Forms.ProgressBar();
            this.AmtronIpAddressLabel = new System.Windows.Forms.Label();
            this.AmtronIpAddressTextBox = new System.Windows.Forms.TextBox();
            this.InfoLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // AmtronPinLabel
            // 
            this.AmtronPinLabel.AutoSize = true;
            this.AmtronPinLabel.Location = new System.Drawing.Point(33, 87);
            this.AmtronPinLabel.Name = "AmtronPinLabel";
            this.AmtronPinLabel.Size = new System.Drawing.Size(165, 13);
            this.AmtronPinLabel.TabIndex = 3;
            this.AmtronPinLabel.Text = "AMTRON User or Installation PIN";
            // 
            // AmtronPinTextBox
            // 
            this.AmtronPinTextBox.Location = new System.Drawing.Point(33, 103);
            this.AmtronPinTextBox.Name = "AmtronPinTextBox";
            this.AmtronPinTextBox.Size = new System.Drawing.Size(165, 20);
            this.AmtronPinTextBox.TabIndex = 2;
            this.AmtronPinTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.AmtronPinTextBox.UseSystemPasswordChar = true;
            this.AmtronPinTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AmtronPinTextBox_KeyDown);
            // 
            // StartButton
            // 
            this.StartButton.Location = new System.Drawing.Point(71, 140);
            this.StartButton.Name = "StartButton";
            this.StartButton.Size = new System.Drawing.Size(97, 34);
            this.StartButton.TabIndex = 4;
            this.StartButton.Text = "Start Update";
            this.StartButton.UseVisualStyleBackColor = true;
            this.StartButton.Click += new System.EventHandler(this.StartButton_Click);
            // 
            // HelpButton
            // 
            this.HelpButton.Enabled = false;
            this.HelpButton.Location = new System.Drawing.Point(217, 58);
            this.HelpButton.Name = "HelpButton";
            this.HelpButton.Size = new System.Drawing.Size(69, 23);
            this.HelpButton.TabIndex = 6;
            this.HelpButton.Text = "Help";
            this.HelpButton.UseVisualStyleBackColor = true;
            this.HelpButton.Visible = false;
            this.HelpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // StatusBar
            // 
            this.StatusBar.Location = new System.Drawing.Point(33, 192);
            this.StatusBar.Name = "StatusBar";
            this.StatusBar.Size = new System.Drawing.Size(165, 29);
            this.StatusBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.StatusBar.TabIndex = 7;
            // 
            // AmtronIpAddressLabel
            // 
            this.AmtronIpAddressLabel.AutoSize = true;
            this.AmtronIpAddressLabel.Location = new System.Drawing.Point(217, 16);
            this.AmtronIpAddressLabel.Name = "AmtronIpAddressLabel";
            this.AmtronIpAddressLabel.Size = new System.Drawing.Size(108, 13);
            this.AmtronIpAddressLabel.TabIndex = 1;
            this.AmtronIpAddressLabel.Text = "AMTRON IP Address";
            this.AmtronIpAddressLabel.Visible = false;
            // 
            // AmtronIpAddressTextBox
            // 
            this.AmtronIpAddressTextBox.Enabled = false;
            this.AmtronIpAddressTextBox.Location = new System.Drawing.Point(217, 32);
            this.AmtronIpAddressTextBox.Name = "AmtronIpAddressTextBox";
            this.AmtronIpAddressTextBox.Size = new System.Drawing.Size(165, 20);
            this.AmtronIpAddressTextBox.TabIndex = 0;
            this.AmtronIpAddressTextBox.Visible = false;
            // 
            // InfoLabel
            // 
            this.InfoLabel.Location = new System.Drawing.Point(12, 9);
            this.InfoLabel.Name = "InfoLabel";
            this.InfoLabel.Size = new System.Drawing.Size(211, 72);
            this.InfoLabel.TabIndex = 8;
            this.InfoLabel.Text = "Please connect your PC to the AMTRON Access Point WLAN, enter the User or the Installation PIN in the field below and then click the Start Update button.";
            this.InfoLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(235, 243);
            this.Controls.Add(this.InfoLabel);
            this.Controls.Add(this.StatusBar);
            this.Controls.Add(this.HelpButton);
            this.Controls.Add(this.StartButton);
            this.Controls.Add(this.AmtronPinLabel);
            this.Controls.Add(this.AmtronPinTextBox);
            this.Controls.Add(this.AmtronIpAddressLabel);
            this.Controls.Add(this.AmtronIpAddressTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DORVOFEN AMTRON Updater 1.10";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label AmtronPinLabel;
        private System.Windows.Forms.TextBox AmtronPinTextBox;
        private System.Windows.Forms.Button StartButton;
        private System.Windows.Forms.Button HelpButton;
        private System.Windows.Forms.ProgressBar StatusBar;
        private System.Windows.Forms.Label AmtronIpAddressLabel;
        private System.Windows.Forms.TextBox AmtronIpAddressTextBox;
        private System.Windows.Forms.Label InfoLabel;
    }
}
