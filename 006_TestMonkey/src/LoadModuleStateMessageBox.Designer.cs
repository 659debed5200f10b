namespace TestMonkey
{
    partial class LoadModuleStateMessageBox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox cbStopDisplay;
        private System.Windows.Forms.Button bAcknowlage;
        private System.Windows.Forms.Label labMessage;
        private System.Windows.Forms.Label labCustomMessage;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadModuleStateMessageBox));
            this.cbStopDisplay = new System.Windows.Forms.CheckBox();
            this.bAcknowlage = new System.Windows.Forms.Button();
            this.labMessage = new System.Windows.Forms.Label();
            this.labCustomMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cbStopDisplay
            // 
            this.cbStopDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbStopDisplay.AutoSize = true;
            this.cbStopDisplay.Location = new System.Drawing.Point(31, 111);
            this.cbStopDisplay.Name = "cbStopDisplay";
            this.cbStopDisplay.Size = new System.Drawing.Size(190, 18);
            this.cbStopDisplay.TabIndex = 1;
            this.cbStopDisplay.Text = "Do not display this message again";
            this.cbStopDisplay.UseVisualStyleBackColor = true;
            this.cbStopDisplay.CheckedChanged += new System.EventHandler(this.cbStopDisplay_CheckedChanged);
            // 
            // bAcknowlage
            // 
            this.bAcknowlage.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.bAcknowlage.Location = new System.Drawing.Point(167, 151);
            this.bAcknowlage.Margin = new System.Windows.Forms.Padding(0);
            this.bAcknowlage.MaximumSize = new System.Drawing.Size(65, 23);
            this.bAcknowlage.MinimumSize = new System.Drawing.Size(65, 23);
            this.bAcknowlage.Name = "bAcknowlage";
            this.bAcknowlage.Size = new System.Drawing.Size(65, 23);
            this.bAcknowlage.TabIndex = 2;
            this.bAcknowlage.Text = "OK";
            this.bAcknowlage.UseVisualStyleBackColor = true;
            this.bAcknowlage.Click += new System.EventHandler(this.bAcknowlage_Click);
            // 
            // labMessage
            // 
            this.labMessage.AutoSize = true;
            this.labMessage.Location = new System.Drawing.Point(12, 9);
            this.labMessage.Name = "labMessage";
            this.labMessage.Size = new System.Drawing.Size(156, 14);
            this.labMessage.TabIndex = 3;
            this.labMessage.Text = "has been Successfully loaded.";
            // 
            // labCustomMessage
            // 
            this.labCustomMessage.AutoSize = true;
            this.labCustomMessage.Location = new System.Drawing.Point(12, 38);
            this.labCustomMessage.Name = "labCustomMessage";
            this.labCustomMessage.Size = new System.Drawing.Size(367, 56);
            this.labCustomMessage.TabIndex = 4;
            this.labCustomMessage.Text = "The module has been put into the state it was in at the time of the file save.\r\n\r\n" +
    "NOTE: Glitch/Cycle is not started automatically, the module is idle and\r\nawaiting " +
    "commands";
            // 
            // LoadModuleStateMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(399, 186);
            this.Controls.Add(this.labCustomMessage);
            this.Controls.Add(this.labMessage);
            this.Controls.Add(this.bAcknowlage);
            this.Controls.Add(this.cbStopDisplay);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(10000, 10000);
            this.MinimumSize = new System.Drawing.Size(306, 122);
            this.Name = "LoadModuleStateMessageBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Load Successful";
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion
    }
}
