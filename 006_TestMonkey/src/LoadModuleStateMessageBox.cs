using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TestMonkey
{
    /// <summary>
    /// This class is just a message box with the abbility to be turned off but this device only
    /// </summary>
    internal partial class LoadModuleStateMessageBox : Form
    {
        private static Dictionary<IWin32Window, LoadModuleStateMessageBox> mMessageBoxes;
        private bool mStopDisplayingMessage;
        
        //Constructor
        public LoadModuleStateMessageBox(string FileName)
        {
            InitializeComponent();
            this.labMessage.Text = FileName + " " + this.labMessage.Text;
            this.mStopDisplayingMessage = false;
            this.Text = "Load Successful";
            this.Icon = SystemIcons.Information;
            this.TopMost = true;
        }

        //Shows one message box per owner window
        public static bool ShowMessage(IWin32Window Owner, string FileName, string CustomMessage)
        {
            //Chekc that it is initialised
            if (LoadModuleStateMessageBox.mMessageBoxes == null)
            {
                LoadModuleStateMessageBox.mMessageBoxes = new Dictionary<IWin32Window, LoadModuleStateMessageBox>();
            }
            //checks if the window has been used already, incase if they have relode the resorces 
            if (LoadModuleStateMessageBox.mMessageBoxes.ContainsKey(Owner))
            {
                //close and remove the message box from memmory 
                LoadModuleStateMessageBox.mMessageBoxes[Owner].Close();
                // Dictionary.Add below throws on a duplicate key, so the old entry must go first.
                LoadModuleStateMessageBox.mMessageBoxes.Remove(Owner);
            }

            LoadModuleStateMessageBox box = new LoadModuleStateMessageBox(FileName);

            //File Import Message ReSizer
            if (CustomMessage != null)
            {
                //Adding the message into the labCustommessage
                box.labCustomMessage.Text = CustomMessage;
                //removes to ability to tick the check box.
                box.cbStopDisplay.Visible = false;

                //This is a resizing opereation.
                int bottomMargin;
                int height;
                int width;

                //The bottom margin of the message box 
                bottomMargin = (box.Height - (box.bAcknowlage.Location.Y + box.bAcknowlage.Height)) + box.bAcknowlage.Height + 10;
                //The Height Variable, assinged
                height = (box.labCustomMessage.Location.Y * 2) + box.labCustomMessage.Height + bottomMargin;

                //The Width Variable, Pre initiliased with a value so if else statements werent needed.
                width = box.labCustomMessage.Location.X * 2 + box.labCustomMessage.Width;

                //Compares the Message labels widths to see witch is greater
                if (width < (box.labMessage.Location.X * 2 + box.labMessage.Width))
                {
                    width = box.labMessage.Location.X * 2 + box.labMessage.Width;
                }
                //This compares the Minimum params of the current messagBox instance has 
                if (width < box.MinimumSize.Width)
                {
                    width = box.MinimumSize.Width;
                }
                //Compare the Minimum params of the current messageBox is larger than the current Height instance
                if (height < box.MinimumSize.Height)
                {
                    height = box.MinimumSize.Height;
                }
                box.Size = new Size(width, height);
            }
            LoadModuleStateMessageBox.mMessageBoxes.Add(Owner, box);
            // This blocks until the box closes. With a custom message the check box is hidden, so
            // this always returns false.
            box.ShowDialog(Owner);
            return box.mStopDisplayingMessage;
        }

        //Stores the state of the check box so it can be returned to the caller
        private void cbStopDisplay_CheckedChanged(object sender, EventArgs e)
        {
            // Tracks every change, so unticking before closing returns false.
            this.mStopDisplayingMessage = this.cbStopDisplay.Checked;
        }

        //the acknowelage button
        private void bAcknowlage_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
