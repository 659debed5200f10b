/*
 * A fixed-size, always-on-top error dialog that tells the user a module has disconnected and
 * offers choices on how to continue. The constructor stores the owner and button set and builds
 * the message text for that set. The caller then toggles the dialog between the disconnected view
 * and a "Reconnecting..." view with a Cancel Scan button, using the two public switch methods.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Renmeza.Torridon.ModuleSelector
{
    public class ModuleDiconnectedMessageBox : Form
    {
        internal Form mOwner;

        /// <summary>
        /// The different buttons that this message box can display
        /// </summary>
        private ModuleDisconnectedButtons mButtons;

        private System.ComponentModel.IContainer components;
        private Label labMessage;
        private Label labReconnectingMessage;
        internal Button bReconnect;
        internal Button bCloseScreen;
        internal Button bWorkOffline;
        internal Button bCancel;
        internal Button bHiddenCloseButton;

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="Owner">Parent Window</param>
        /// <param name="Message">Message to Display in the window</param>
        /// <param name="Title">The title of this window</param>
        /// <param name="ButtonOptions">The buttons that this messagebox will display</param>
        internal ModuleDiconnectedMessageBox(Form Owner, string Message, string Title, ModuleDisconnectedButtons ButtonOptions)
        {
            //Sets up the messagebox to display
            mOwner = Owner;
            mButtons = ButtonOptions;
            InitializeComponent();

            //Sets up the window options
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // With ControlBox off, the title bar shows no close, minimize or maximize buttons.
            this.ControlBox = false;

            //Displayes the text
            this.Text = Title;
            // The hidden close button has no text, and its border, hover and press colours all
            // equal the form background, so it stays on the form but cannot be seen.
            bHiddenCloseButton.Text = "";
            bHiddenCloseButton.FlatStyle = FlatStyle.Flat;
            bHiddenCloseButton.FlatAppearance.BorderColor = this.BackColor;
            bHiddenCloseButton.FlatAppearance.MouseOverBackColor = this.BackColor;
            bHiddenCloseButton.FlatAppearance.MouseDownBackColor = this.BackColor;

            //Displays the buttons
            if (ButtonOptions == ModuleDisconnectedButtons.ReconnectWorkOfflineClose)
            {
                labMessage.Text = Message + "\n\nEither:\n1) Reconnect the Module and click 'Reconnect',\n2) Choose to work without Module connection by clicking 'Work Offline' or\n3) Click 'Close Screen' to close the screen";
            }
            else if (ButtonOptions == ModuleDisconnectedButtons.ReconnectClose)
            {
                labMessage.Text = Message + "\n\nEither:\n1) Reconnect the Module and click 'Reconnect' or\n2) Click 'Close Screen' to close the screen";
                bWorkOffline.Visible = false;
            }

            this.Icon = SystemIcons.Error;
            this.TopMost = true;
        }

        #region Visible Methods
        //Methods called by the parent window and other windows

        /// <summary>
        /// Switches the buttons to be reconnect window
        /// </summary>
        public void SwitchToReconnecting()
        {
            // bCancel sits at the same location as bWorkOffline (192, 101), so Cancel Scan appears
            // where Work Offline was.
            bReconnect.Visible = false;
            bWorkOffline.Visible = false;
            bCloseScreen.Visible = false;
            labMessage.Visible = false;

            labReconnectingMessage.Visible = true;
            bCancel.Visible = true;
        }

        /// <summary>
        /// Switches the buttons back to be the disconnected message
        /// </summary>
        public void SwitchToDisconnectedMessage()
        {

            bCancel.Visible = false;
            labReconnectingMessage.Visible = false;

            labMessage.Visible = true;
            bReconnect.Visible = true;
            bCloseScreen.Visible = true;

            // This matches the constructor, which hides Work Offline for ReconnectClose, so that
            // button never reappears for that option.
            if (mButtons == ModuleDisconnectedButtons.ReconnectWorkOfflineClose)
            {
                bWorkOffline.Visible = true;
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// MinimumSize and MaximumSize are both 491x175, which locks the window size. The bottom
        /// anchors keep the buttons pinned to the lower edge.
        /// </summary>
        private void InitializeComponent()
        {
            labMessage = new Label();
            labReconnectingMessage = new Label();
            bReconnect = new Button();
            bWorkOffline = new Button();
            bCancel = new Button();
            bCloseScreen = new Button();
            bHiddenCloseButton = new Button();
            this.SuspendLayout();

            labMessage.AutoSize = true;
            labMessage.Location = new Point(12, 13);
            labMessage.Name = "labMessage";
            labMessage.Size = new Size(0, 13);
            labMessage.TabIndex = 3;

            labReconnectingMessage.AutoSize = true;
            labReconnectingMessage.Location = new Point(12, 13);
            labReconnectingMessage.Name = "labReconnectingMessage";
            labReconnectingMessage.Size = new Size(0, 13);
            labReconnectingMessage.Visible = false;
            labReconnectingMessage.TabIndex = 3;
            labReconnectingMessage.Text = "Reconnecting...";
            labReconnectingMessage.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Regular);
            labReconnectingMessage.TextAlign = ContentAlignment.MiddleCenter;

            bReconnect.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            bReconnect.Location = new Point(12, 101);
            bReconnect.Name = "bReconnect";
            bReconnect.Size = new Size(96, 23);
            bReconnect.TabIndex = 1;
            bReconnect.Text = "Reconnect";
            bReconnect.UseVisualStyleBackColor = true;

            bWorkOffline.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            bWorkOffline.Location = new Point(192, 101);
            bWorkOffline.Name = "bWorkOffline";
            bWorkOffline.Size = new Size(96, 23);
            bWorkOffline.TabIndex = 4;
            bWorkOffline.Text = "Work Offline";
            bWorkOffline.UseVisualStyleBackColor = true;

            bCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            bCancel.Location = new Point(192, 101);
            bCancel.Name = "bCancel";
            bCancel.Size = new Size(96, 23);
            bCancel.TabIndex = 4;
            bCancel.Text = "Cancel Scan";
            bCancel.UseVisualStyleBackColor = true;
            bCancel.Visible = false;

            bCloseScreen.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            bCloseScreen.Location = new Point(364, 101);
            bCloseScreen.Name = "bCloseScreen";
            bCloseScreen.Size = new Size(99, 23);
            bCloseScreen.TabIndex = 2;
            bCloseScreen.Text = "Close Screen";
            bCloseScreen.UseVisualStyleBackColor = true;

            bHiddenCloseButton.Location = new Point(3, 114);
            bHiddenCloseButton.Name = "bHiddenCloseButton";
            bHiddenCloseButton.Size = new Size(10, 10);
            bHiddenCloseButton.TabIndex = 5;
            bHiddenCloseButton.TabStop = false;
            bHiddenCloseButton.Text = "button1";
            bHiddenCloseButton.UseVisualStyleBackColor = true;

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(475, 136);
            this.Controls.Add(labMessage);
            this.Controls.Add(labReconnectingMessage);
            this.Controls.Add(bReconnect);
            this.Controls.Add(bWorkOffline);
            this.Controls.Add(bCancel);
            this.Controls.Add(bCloseScreen);
            this.Controls.Add(bHiddenCloseButton);
            this.MaximumSize = new Size(491, 175);
            this.MinimumSize = new Size(491, 175);
            this.Name = "ModuleDiconnectedMessageBox";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ExceptionThrownMessageBox";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
