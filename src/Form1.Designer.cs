namespace ZeroConfBrowser
{
    partial class Form1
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
            this.discoverButton = new System.Windows.Forms.Button();
            this.resultsListView = new System.Windows.Forms.ListView();
            this.timeoutColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.ipAddressColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.macAddressColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.logTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // discoverButton
            // 
            this.discoverButton.Location = new System.Drawing.Point(12, 12);
            this.discoverButton.Name = "discoverButton";
            this.discoverButton.Size = new System.Drawing.Size(75, 23);
            this.discoverButton.TabIndex = 0;
            this.discoverButton.Text = "Discover";
            this.discoverButton.UseVisualStyleBackColor = true;
            this.discoverButton.Click += new System.EventHandler(this.discoverButton_Click);
            // 
            // resultsListView
            // 
            this.resultsListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resultsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.timeoutColumnHeader,
            this.ipAddressColumnHeader,
            this.macAddressColumnHeader});
            this.resultsListView.FullRowSelect = true;
            this.resultsListView.Location = new System.Drawing.Point(12, 41);
            this.resultsListView.Name = "resultsListView";
            this.resultsListView.Size = new System.Drawing.Size(560, 150);
            this.resultsListView.TabIndex = 1;
            this.resultsListView.UseCompatibleStateImageBehavior = false;
            this.resultsListView.View = System.Windows.Forms.View.Details;
            // 
            // timeoutColumnHeader
            // 
            this.timeoutColumnHeader.Text = "Timeout";
            this.timeoutColumnHeader.Width = 80;
            // 
            // ipAddressColumnHeader
            // 
            this.ipAddressColumnHeader.Text = "IP Address";
            this.ipAddressColumnHeader.Width = 150;
            // 
            // macAddressColumnHeader
            // 
            this.macAddressColumnHeader.Text = "MAC Address";
            this.macAddressColumnHeader.Width = 150;
            // 
            // logTextBox
            // 
            this.logTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.logTextBox.Location = new System.Drawing.Point(12, 197);
            this.logTextBox.Multiline = true;
            this.logTextBox.Name = "logTextBox";
            this.logTextBox.ReadOnly = true;
            this.logTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.logTextBox.Size = new System.Drawing.Size(560, 252);
            this.logTextBox.TabIndex = 2;
            this.logTextBox.WordWrap = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 461);
            this.Controls.Add(this.logTextBox);
            this.Controls.Add(this.resultsListView);
            this.Controls.Add(this.discoverButton);
            this.Name = "Form1";
            this.Text = "ZeroConf Browser";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button discoverButton;
        private System.Windows.Forms.ListView resultsListView;
        private System.Windows.Forms.ColumnHeader timeoutColumnHeader;
        private System.Windows.Forms.ColumnHeader ipAddressColumnHeader;
        private System.Windows.Forms.ColumnHeader macAddressColumnHeader;
        private System.Windows.Forms.TextBox logTextBox;
    }
}
