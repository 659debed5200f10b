/*
 * Shows one custom "module disconnected" dialog per owner form and reports the user's button
 * choice through the ResultRecieved event. ShowException closes out any dialog already held for
 * that owner, wires the dialog's buttons and closing event, records it in a shared map, then shows
 * it. Each button handler raises ResultRecieved with a result and the dialog's owner, and some
 * also close the dialog. Abort closes dialogs from code with a NotChosen result. Closing a dialog
 * removes its map entry under the same lock that ShowException uses.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Renmeza.Torridon.ModuleSelector
{
    public class ModuleDiconnectedMessageBoxHandler
    {
        #region Definitions
        public delegate void MessageBoxClosedHandler(object sender, DisconnectedResultEventArgs e);
        public event MessageBoxClosedHandler ResultRecieved;
        /// <summary>
        /// Static map from owner form to its dialog, so one owner has at most one dialog in it at a
        /// time.
        /// </summary>
        private static Dictionary<Form, ModuleDiconnectedMessageBox> mMessageBoxes;
        /// <summary>
        /// Guards changes to the map made by ShowException and by the closing handler.
        /// </summary>
        private object ThreadLock = new object();
        #endregion

        /*The constructor of the class*/
        #region Constructor
        public ModuleDiconnectedMessageBoxHandler()
        {
            // Each new handler replaces the shared static map, dropping entries held for earlier
            // handlers.
            mMessageBoxes = new Dictionary<Form, ModuleDiconnectedMessageBox>();
        }
        #endregion

        /*
         * This function replaces any message box already shown for the owner and shows a new one
         */
        #region ShowException Function
        public void ShowException(Form Owner, String Message, String Title, ModuleDisconnectedButtons ButtonOptions)
        {
            ModuleDiconnectedMessageBox MessageBox;
            lock (ThreadLock)
            {
                // Removing the old entry first lets the later Add succeed, since Add throws on a
                // key that is already present.
                if (mMessageBoxes.ContainsKey(Owner))
                {
                    // The old dialog is disposed on the thread that owns it.
                    if(mMessageBoxes[Owner].InvokeRequired)
                    {
                        mMessageBoxes[Owner].Invoke((MethodInvoker)delegate
                        {
                            mMessageBoxes[Owner].Dispose();
                            mMessageBoxes.Remove(Owner);
                        });
                    }
                    else
                    {
                        mMessageBoxes[Owner].Dispose();
                        mMessageBoxes.Remove(Owner);
                    }
                    
                    
                }
                
                // Only the map update happens under the lock, so showing the dialog below does not
                // hold up other callers.
                MessageBox = new ModuleDiconnectedMessageBox(Owner, Message, Title, ButtonOptions);
                MessageBox.FormClosing += ModuleDiconnectedMessageBox_FormClosing;
                MessageBox.bReconnect.Click += bReconnect_Click;
                MessageBox.bWorkOffline.Click += bWorkOffline_Click;
                MessageBox.bCancel.Click += bCancel_Click;
                MessageBox.bCloseScreen.Click += bCloseScreen_Click;
                mMessageBoxes.Add(Owner, MessageBox);
            }
            // From another thread, the dialog is shown modeless through the owner's thread and the
            // call returns. On the owner's thread, ShowDialog blocks until the dialog closes.
            if (Owner.InvokeRequired)
            {
                Owner.Invoke((MethodInvoker)delegate
                {
                    MessageBox.Show(Owner);
                });
            }
            else
            {
                MessageBox.ShowDialog(Owner);
            }
        }

        public void Abort(Form Owner)
        {
            if (Owner == null)
            {
                // The keys are copied first because closing a dialog removes its entry through the
                // FormClosing handler, which would change the map during the loop.
                foreach (Form f in new List<Form>(mMessageBoxes.Keys))
                {
                    ModuleDiconnectedMessageBox Instance = mMessageBoxes[f];
                    if (Instance.InvokeRequired)
                    {
                        // This closes every dialog without waiting, while the single-owner branch
                        // below waits for the close to finish.
                        Instance.BeginInvoke((MethodInvoker)delegate
                        { bHiddenCloseButton_Click(Instance.bHiddenCloseButton, null); });
                    }
                    else
                    {
                        bHiddenCloseButton_Click(Instance.bHiddenCloseButton, null);
                    }
                }
            }
            else
            {
                // An owner with no dialog is ignored.
                if (mMessageBoxes.ContainsKey(Owner))
                {
                    ModuleDiconnectedMessageBox Instance = mMessageBoxes[Owner];
                    if (Instance.InvokeRequired)
                    {
                        Instance.Invoke((MethodInvoker)delegate
                        { bHiddenCloseButton_Click(Instance.bHiddenCloseButton, null); });
                    }
                    else
                    {
                        bHiddenCloseButton_Click(Instance.bHiddenCloseButton, null);
                    }
                }
            }
        }
        #endregion
        #region FormClosingFunctions

        private void bReconnect_Click(object sender, EventArgs e)
        {
            // FindForm returns the dialog that contains the clicked button, and the dialog's owner
            // is read from it.
            ModuleDiconnectedMessageBox Instance = (ModuleDiconnectedMessageBox)((Button)sender).FindForm();
            // Reconnect reports its result but leaves the dialog open.
            ResultRecieved(Instance, new DisconnectedResultEventArgs(ModuleDisconnectedResult.Reconnect, Instance.mOwner));
        }

        private void bWorkOffline_Click(object sender, EventArgs e)
        {
            ModuleDiconnectedMessageBox Instance = (ModuleDiconnectedMessageBox)((Button)sender).FindForm();
            ResultRecieved(Instance, new DisconnectedResultEventArgs(ModuleDisconnectedResult.WorkOffline, Instance.mOwner));
            // Work-offline reports first and then closes, so listeners see the result before the
            // map entry is removed.
            Instance.Close();
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            ModuleDiconnectedMessageBox Instance = (ModuleDiconnectedMessageBox)((Button)sender).FindForm();
            // Cancel reports its result without closing the dialog.
            ResultRecieved(Instance, new DisconnectedResultEventArgs(ModuleDisconnectedResult.CancelScan, Instance.mOwner));
        }
        private void bCloseScreen_Click(object sender, EventArgs e)
        {
            ModuleDiconnectedMessageBox Instance = (ModuleDiconnectedMessageBox)((Button)sender).FindForm();
            ResultRecieved(Instance, new DisconnectedResultEventArgs(ModuleDisconnectedResult.CloseScreen, Instance.mOwner));
            Instance.Close();
        }
        /// <summary>
        /// Abort uses this hidden button's handler to report NotChosen and then close.
        /// </summary>
        internal void bHiddenCloseButton_Click(object sender, EventArgs e)
        {
            ModuleDiconnectedMessageBox Instance = (ModuleDiconnectedMessageBox)((Button)sender).FindForm();
            ResultRecieved(Instance, new DisconnectedResultEventArgs(ModuleDisconnectedResult.NotChosen, Instance.mOwner));
            Instance.Close();
        }

        private void ModuleDiconnectedMessageBox_FormClosing(object sender, FormClosingEventArgs e)
        {
            ModuleDiconnectedMessageBox Instance = (ModuleDiconnectedMessageBox)sender;
            lock (ThreadLock)
            {
                // Removal by owner happens for every closing path, whether from a button or from
                // Abort.
                mMessageBoxes.Remove(Instance.mOwner);
            }
        }
        #endregion

    
    }
}
