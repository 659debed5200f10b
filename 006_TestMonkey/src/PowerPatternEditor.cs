/*
 * Edits the output patterns of two ports of mParent.mModule as rows of time, millivolts and an
 * interpolate flag: port 0 in the 12V grid and port 1 in the 5V grid. One scope draws both
 * patterns, and the form also sets how often the pattern repeats. Grid edits, added rows, deleted
 * rows and clears go straight to the module through AddPatternPoint, DeletePatternPoint and
 * ClearOutputPattern. NotifyGraphRedraw then rebuilds both grids through LoadGrid from the point
 * lists passed to the constructor. Two flags coordinate this: mInternalEdit is raised while code
 * changes grid rows, so the change handlers do not echo those changes back to the module, and
 * mIntSetup is raised during construction and loading, so repeat-count changes are not sent.
 * Patterns can be saved to and loaded from a text file with @SETUP, @REPEAT and per-port blocks;
 * loading writes into the module and then refreshes the grids.
 */
using Renmeza.Torridon.StandardModules;
using static Renmeza.Torridon.StandardModules.PowerModulePort;
using static Renmeza.Torridon.StandardModules.TorridonPowerModule;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TestMonkey
{
    public partial class PowerPatternEditor : Form
    {

        /// <summary>
        /// Point list for port 1, shown in gridPattern5v. LoadGrid reads it to fill that grid,
        /// while edits made in this form are sent to the module and are not written into this list
        /// here.
        /// </summary>
        List<PowerModulePatternPoint> m5vPoints; 
        /// <summary>
        /// Point list for port 0, read by LoadGrid to fill gridPattern12v in the same way.
        /// </summary>
        List<PowerModulePatternPoint> m12vPoints;
        /// <summary>
        /// Owning screen. It supplies the module (as both mModule and Module), the DC level inputs
        /// saved with a pattern, command-response logging, and the device sync calls.
        /// </summary>
        PowerMainScreen mParent;
        /// <summary>
        /// While true, the CellValueChanged and RowsRemoved handlers ignore grid changes, so rows
        /// written or removed by code are not sent to the module as user edits. It is a plain flag,
        /// not a counter.
        /// </summary>
        bool mInternalEdit;
        /// <summary>
        /// While true, numericRunCount_ValueChanged does not send the repeat count to the module.
        /// It is raised for the constructor and for PowerPatternEditor_Load, while the count
        /// control is being filled from the module's own value.
        /// </summary>
        bool mIntSetup;

        private int init12V;
        /// <summary>
        /// Initial port 1 level from a 5vinit= line, applied to mParent.numeric5vDcLevel on the
        /// same terms.
        /// </summary>
        private int init5V;
        /// <summary>
        /// Set when either init line parses. Cleared only when the user accepts the saved levels.
        /// </summary>
        private bool hasSavedOutputVoltages = false;

        /// <summary>
        /// Builds the form around the given parent and point lists. Both guard flags stay raised
        /// until the end of construction, so any handler that runs before then treats the changes
        /// it sees as internal.
        /// </summary>
        public PowerPatternEditor(PowerMainScreen Parent, List<PowerModulePatternPoint> Points5v, List<PowerModulePatternPoint> Points12v)
        {

            //update our parent variables for this new window
            mParent = Parent;
            // Ports for the scope to draw; they are the same two ports whose patterns the grids
            // edit.
            List<PowerModulePort> portlist = new List<PowerModulePort>();  

            mIntSetup = true;
            mInternalEdit = true;
            InitializeComponent();

            m5vPoints = Points5v;
            m12vPoints = Points12v;
            
            //Autosize the grid rows
            gridPattern5v.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            // Fill sizing is switched off while the 5V index column gets a width and fill weight
            // of 50, then switched back on. With fill sizing, FillWeight sets the column's share
            // relative to the other columns, whose default weight is 100.
            colIndex.Width = 50; //set the width of the first column
            colIndex.FillWeight = 50;
            gridPattern5v.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            //set the ports to display
            portlist.Add(mParent.mModule.Model_GetPort(0));
            // Port 0 goes first in the list and port 1 second.
            portlist.Add(mParent.mModule.Model_GetPort(1));
            scopePattern12v.DisplayPorts = portlist;

            // Top of the vertical axis in millivolts, the same unit as the grids' Voltage (mV)
            // columns.
            scopePattern12v.YAxisDisplayMax = 15000;

            mIntSetup = false;
            mInternalEdit = false;
        }


        /// <summary>
        /// Refreshes after any module change by treating both patterns as edited. This makes the
        /// scope recompute its pattern length and rebuilds both grids through LoadGrid.
        /// </summary>
        void NotifyGraphRedraw()
        {
            RedrawGraphics(true,true);
        }


        /// <summary>
        /// Sets the scope's repeat count and redraws. Only Pattern12vEdited decides the rest: when
        /// it is true the scope recomputes its pattern length and both grids are rewritten from the
        /// point lists; when it is false the scope is only repainted.
        /// </summary>
        public void RedrawGraphics(bool Pattern5vEdited, bool Pattern12vEdited)
        {
          

            // With Show Pattern Repeats checked the scope draws numericRunCount.Value repetitions,
            // otherwise one. For example, COUNT mode with a count of 3 gives RepeatCount 3, and
            // unchecking the menu item gives 1 whatever the count.
            int count = (int)numericRunCount.Value;

                //if needed, redraw the 12v graph if it has been edited
                if (cmdShowRepeats.Checked)
                {
                    scopePattern12v.RepeatCount = count;
                }
                else 
                {
                    scopePattern12v.RepeatCount = 1;
                }
                
                //Draw the graph again with the newww update
                if (Pattern12vEdited)
                {
                    scopePattern12v.PatternLength_Changed();
                    // Every add, delete, clear and cell edit reaches this point through
                    // NotifyGraphRedraw, so the grids are rewritten from m5vPoints and m12vPoints
                    // after each change. LoadGrid lowers mInternalEdit when it returns.
                    LoadGrid();
                }
                else scopePattern12v.Invalidate();
        }

        /// <summary>
        /// Saves the Patterns to a .csv File
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns>True if saving was sucessful</returns>
        private bool SaveCsvPowerPattern(string FilePath)
        {
            //mark true if the saving was a sucess
            bool success = true;
            StreamWriter writer = null;
            try
            {
                // Opens FilePath for overwriting. The output is plain text: a format line, then
                // @SETUP, @REPEAT and one block per port, each closed by @END and followed by a
                // blank line. LoadCsvPowerPattern reads this layout under the .2 header.
                writer = new StreamWriter(FilePath, false);

                if (writer != null)
                {
                    // The loader compares this header after trimming spaces and commas from both
                    // ends and lowering its case.
                    writer.WriteLine("#!TestMonkey.PowerPattern.2");
                    writer.WriteLine("");
                    
                    writer.WriteLine("@SETUP");
                    // Initial DC levels come from the parent screen's inputs, written with the
                    // decimal's default string form. The loader parses them back as plain integers
                    // into init12V and init5V.
                    writer.WriteLine("12Vinit=" + mParent.numeric12vDcLevel.Value.ToString());
                    writer.WriteLine("5Vinit=" + mParent.numeric5vDcLevel.Value.ToString());
                    writer.WriteLine("@END");
                    writer.WriteLine("");

                    writer.WriteLine("@REPEAT");
                    // The loader depends on RepeatCount coming before RepeatMode. Reading the mode
                    // resets the count through comboRunMode_SelectedIndexChanged, and the loader
                    // restores the count it read earlier only for COUNT. The count is formatted
                    // with the English culture.
                    writer.WriteLine("RepeatCount=" + numericRunCount.Value.ToString(CultureInfo.GetCultureInfo("en")));
                    // The mode is the combo's displayed text: ONCE, COUNT or CYCLE.
                    writer.WriteLine("RepeatMode=" + comboRunMode.Text);
                    writer.WriteLine("@END");
                    writer.WriteLine("");

                    // The block is named "@" plus port 0's name, and the loader finds it by that
                    // prefix.
                    writer.WriteLine("@" + mParent.mModule.Model_GetPort(0).PortName);
                    // Rows are written in grid order, without the index column. Time text, voltage
                    // and interpolate flag are joined by commas, each formatted with the invariant
                    // culture. For example, a row with time cell 10mS, voltage 500 and a ticked
                    // box becomes 10mS,500,True.
                    for (int i = 0; i < gridPattern12v.Rows.Count; i++)
                    {
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}", gridPattern12v.Rows[i].Cells[1].Value) + "," + string.Format(CultureInfo.InvariantCulture, "{0}", gridPattern12v.Rows[i].Cells[2].Value) + "," + string.Format(CultureInfo.InvariantCulture, "{0}", gridPattern12v.Rows[i].Cells[3].Value));
                    }
                    writer.WriteLine("@END");
                    writer.WriteLine("");

                    // Port 1's block is written the same way from the 5V grid.
                    writer.WriteLine("@" + mParent.mModule.Model_GetPort(1).PortName);
                    for (int i = 0; i < gridPattern5v.Rows.Count; i++)
                    {
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}", gridPattern5v.Rows[i].Cells[1].Value) + "," + string.Format(CultureInfo.InvariantCulture, "{0}", gridPattern5v.Rows[i].Cells[2].Value) + "," + string.Format(CultureInfo.InvariantCulture, "{0}", gridPattern5v.Rows[i].Cells[3].Value));
                    }
                    writer.WriteLine("@END");
                    writer.WriteLine("");
                }
                else
                {
                    success = false;
                }
            }
            catch
            {
                // Any exception while creating or writing the output, such as a bad path or denied
                // access, becomes a false return, and cmdSavePatterns_Click then shows an error.
                // The finally block closes the writer whether or not writing finished, so a failed
                // save can leave a partly written file.
                success = false;
            }
            finally
            {
                //close the file if StreamWriter doesnt return null.
                if (writer != null)
                {
                    writer.Close();
                }
            }

            return success;
        }


        private bool LoadCsvPowerPattern(string FilePath)
        {

            bool success = true;

            if (File.Exists(FilePath))
            {

                string text;

                using StreamReader reader = new StreamReader(FilePath);
                // ReadLine returns null for an empty file. The null-conditional keeps text null,
                // which matches neither header and leads to a false return.
                text = reader.ReadLine()?.Trim(' ', ',').ToLower();

                // Version 1 holds only port blocks. The form's repeat settings and the parent's DC
                // levels are left as they are.
                if (text == "#!testmonkey.powerpattern.1")
                {
                    // Outside a block, empty lines and lines not starting with '@' are skipped, so
                    // free text may sit between blocks.
                    while ((text = reader.ReadLine()) != null)
                    {

                        text = text.Trim(' ', ',').ToLower();

                        if (text.Length > 0)
                        {
                            //confirm this is the beginning of an ACTION (comment lines are ignored)
                            if (text[0] == '@')
                            {

                                //if this is the 12v port then open the layout and load the contents up
                                if (text.IndexOf("@" + mParent.mModule.Model_GetPort(0).PortName) == 0)
                                {
                                    //Clear the current port pattern since we are loading a new one
                                    mParent.mModule.ClearOutputPattern(mParent.mModule.Model_GetPort(0).PortName, true);

                                    // Reads point lines until @END. The port's pattern was cleared
                                    // just before this, so a failure part way through leaves it
                                    // holding only the points read so far.
                                    while (true)
                                    {
                                        text = reader.ReadLine()?.Trim(' ', ',').ToLower();
                                        if (text == null) return false;

                                        if (text == "@end")
                                        {
                                            break;
                                        }

                                        //split it up into the different coloums
                                        string[] splitText = text.Split(',');

                                        // Each point needs exactly three comma-separated fields,
                                        // each trimmed before parsing. For example, "10ms, -500
                                        // ,true" gives the time as TimeHelpers.TimeStrToNum reads
                                        // "10ms", -500 mV and interpolation on. A missing or extra
                                        // field fails the whole load.
                                        if (splitText != null && splitText.Length == 3)
                                        {
                                            int time;
                                            int voltage;
                                            bool interpolate;

                                            if (!TimeHelpers.TimeStrToNum(splitText[0].Trim(), out time)) 
                                            {
                                                return false;
                                            }
                                            
                                            // The voltage is parsed with NumberStyles.Any and the
                                            // English culture, so a leading sign and surrounding
                                            // spaces are accepted. The target is an int.
                                            if (!int.TryParse(splitText[1].Trim(), NumberStyles.Any, CultureInfo.GetCultureInfo("en"), out voltage))
                                            {
                                                return false;
                                            }
                                           
                                            // bool.TryParse ignores case, so the lowered "true"
                                            // and "false" parse back the True and False that the
                                            // save writes.
                                            if (!bool.TryParse(splitText[2].Trim(), out interpolate))
                                            {
                                                return false;
                                            }

                                            PowerModulePatternPoint point = new PowerModulePatternPoint(time, voltage, interpolate);
                                            // Points are added one by one in file order, through
                                            // the same module call that the grid edits use.
                                            mParent.mModule.AddPatternPoint(mParent.mModule.Model_GetPort(0).PortName, point, true);
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                }
                                //if this is the 5V then we open the @5V portion and add the points to the new grid
                                else if (text.IndexOf("@" + mParent.mModule.Model_GetPort(1).PortName) == 0)
                                {
                                    //Clear the current port pattern since we are loading a new one
                                    mParent.mModule.ClearOutputPattern(mParent.mModule.Model_GetPort(1).PortName, true);

                                    // The port 1 block is parsed exactly like the port 0 block:
                                    // the pattern is cleared, then each point is added until @END.
                                    while (true)
                                    {
                                        text = reader.ReadLine()?.Trim(' ', ',').ToLower();
                                        if (text == null) return false;

                                        if (text == "@end")
                                        {
                                            break;
                                        }

                                        //split it up into the different coloums
                                        string[] splitText = text.Split(',');

                                        if (splitText != null && splitText.Length == 3)
                                        {
                                            int time;
                                            int voltage;
                                            bool interpolate;

                                            if (!TimeHelpers.TimeStrToNum(splitText[0].Trim(), out time))
                                            {
                                                return false;
                                            }

                                            if (!int.TryParse(splitText[1].Trim(), NumberStyles.Any, CultureInfo.GetCultureInfo("en"), out voltage))
                                            {
                                                return false;
                                            }

                                            if (!bool.TryParse(splitText[2].Trim(), out interpolate))
                                            {
                                                return false;
                                            }

                                            PowerModulePatternPoint point = new PowerModulePatternPoint(time, voltage, interpolate);
                                            mParent.mModule.AddPatternPoint(mParent.mModule.Model_GetPort(1).PortName, point, true);
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (text == "#!testmonkey.powerpattern.2")
                {
                    // Version 2 adds @REPEAT and @SETUP blocks. Blocks may appear in any order,
                    // and lines between blocks that do not start with '@' are skipped as in
                    // version 1.
                    while ((text = reader.ReadLine()) != null)
                    {

                        text = text.Trim(' ', ',').ToLower();

                        if (text.Length > 0)
                        {
                            //confirm this is the beginning of an ACTION (comment lines are ignored)      
                            if (text[0] == '@')
                            {

                                //Read the repeat options
                                if (text.ToLower().IndexOf("@repeat") == 0)
                                {
                                    // Reads key=value lines until @END. Empty lines and unknown
                                    // keys are skipped.
                                    while (true)
                                    {
                                        if (text == null)
                                        {
                                            break;
                                        }

                                        text = reader.ReadLine()?.Trim(' ', ',').ToLower();
                                        if (text == null) return false;

                                        if (text == "@end")
                                        {
                                            break;
                                        }

                                        if (text.Length > 0)
                                        {
                                            if (text.ToLower().IndexOf("repeatcount=") == 0)
                                            {
                                                int val = text.IndexOf('=');
                                                text = text.Substring(val + 1);
                                                // This int.TryParse uses the current culture.
                                                // Setting numericRunCount.Value raises
                                                // numericRunCount_ValueChanged, which sends the
                                                // count to the module and redraws. The value has to
                                                // lie within the control's Minimum and Maximum,
                                                // since NumericUpDown throws for values outside that
                                                // range.
                                                if (!int.TryParse(text, out int repeats))
                                                {
                                                    return false;
                                                }
                                                numericRunCount.Value = repeats;
                                            }
                                            else if (text.ToLower().IndexOf("repeatmode=") == 0)
                                            {
                                                int val = text.IndexOf('=');
                                                text = text.Substring(val + 1);
                                                // The mode is matched in upper case against ONCE,
                                                // COUNT or CYCLE. If the selection changes,
                                                // comboRunMode_SelectedIndexChanged rewrites the
                                                // count: 1 for ONCE or COUNT, the maximum for CYCLE.
                                                // A COUNT file keeps the RepeatCount read earlier.
                                                decimal count = numericRunCount.Value;
                                                comboRunMode.SelectedItem = text.ToUpper();
                                                if (comboRunMode.Text == "COUNT") numericRunCount.Value = count;
                                            }
                                        }
                                    }
                                }

                                //Read the setup values
                                else if (text.ToLower().IndexOf("@setup") == 0)
                                {
                                    // Collects 12vinit and 5vinit values until @END. At @END it
                                    // asks the user once whether to apply them.
                                    while (true)
                                    {
                                        if (text == null)
                                        {
                                            break;
                                        }

                                        text = reader.ReadLine()?.Trim(' ', ',').ToLower();
                                        if (text == null) return false;

                                        if (text == "@end")
                                        {
                                            // The question appears only if at least one init line
                                            // parsed. On Yes the parent's DC inputs take the saved
                                            // values and the flag is cleared; on No the inputs are
                                            // left untouched.
                                            if (hasSavedOutputVoltages)
                                            {

                                                MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                                                DialogResult conf = MessageBox.Show("Initial output voltages have been saved for this pattern\nWould you like to use these output voltages?", "", buttons);

                                                if (conf == DialogResult.Yes)
                                                {
                                                    mParent.numeric12vDcLevel.Value = init12V;
                                                    mParent.numeric5vDcLevel.Value = init5V;
                                                    hasSavedOutputVoltages = false;
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }

                                            break;
                                        }

                                        if (text.Length > 0)
                                        {

                                            // For example, the line "12vinit=5000" stores 5000 in
                                            // init12V and sets hasSavedOutputVoltages. The text
                                            // after '=' must be a plain integer in the current
                                            // culture; anything else, such as a fraction, fails
                                            // the load.
                                            if (text.ToLower().IndexOf("12vinit=") == 0)
                                            {
                                                int val2 = text.IndexOf("=");
                                                text = text.Substring(val2 + 1);
                                                if (!int.TryParse(text, out init12V))
                                                {
                                                    return false;
                                                }
                                                hasSavedOutputVoltages = true;
                                            }

                                            else if (text.ToLower().IndexOf("5vinit=") == 0)
                                            {
                                                // The 5vinit line is read the same way into init5V.
                                                // The order of the two checks does not matter, since
                                                // no line can start with both "12vinit=" and
                                                // "5vinit=".
                                                int val2 = text.IndexOf("=");
                                                text = text.Substring(val2 + 1);
                                                if (!int.TryParse(text, out init5V))
                                                {
                                                    return false;
                                                }
                                                hasSavedOutputVoltages = true;

                                            }
                                        }
                                    }
                                }
                                //if this is the 12v port then open the layout and load the contents up
                                if (text.IndexOf("@" + mParent.mModule.Model_GetPort(0).PortName) == 0 )
                                {
                                    //Clear the current port pattern since we are loading a new one
                                    mParent.mModule.ClearOutputPattern(mParent.mModule.Model_GetPort(0).PortName, true);

                                    // Port blocks in version 2 are parsed the same way as in
                                    // version 1: the pattern is cleared, then each three-field
                                    // point is added until @END.
                                    while (true)
                                    {
                                        text = reader.ReadLine()?.Trim(' ', ',').ToLower();
                                        if (text == null) return false;

                                        if (text == "@end")
                                        {
                                            break;
                                        }

                                        //split it up into the different coloums
                                        string[] splitText = text.Split(',');

                                        if (splitText != null && splitText.Length == 3)
                                        {
                                            int time;
                                            int voltage;
                                            bool interpolate;

                                            if (!TimeHelpers.TimeStrToNum(splitText[0].Trim(), out time))
                                            {
                                                return false;
                                            }

                                            bool newparse = int.TryParse(splitText[1].Trim(), NumberStyles.Any, CultureInfo.GetCultureInfo("en"), out voltage);
                                            if (!newparse)
                                            {
                                                return false;
                                            }

                                            if (!bool.TryParse(splitText[2].Trim(), out interpolate))
                                            {
                                                return false;
                                            }

                                            PowerModulePatternPoint point = new PowerModulePatternPoint(time, voltage, interpolate);
                                            mParent.mModule.AddPatternPoint(mParent.mModule.Model_GetPort(0).PortName, point, true);
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }

                                }
                                //if this is the 5V then we open the @5V portion and add the points to the new grid
                                else if (text.IndexOf("@" + mParent.mModule.Model_GetPort(1).PortName) == 0)
                                {
                                    //Clear the current port pattern since we are loading a new one
                                    mParent.mModule.ClearOutputPattern(mParent.mModule.Model_GetPort(1).PortName, true);

                                    // The port 1 block follows the same rules, with points going
                                    // to port 1.
                                    while (true)
                                    {
                                        text = reader.ReadLine()?.Trim(' ', ',').ToLower();
                                        if (text == null) return false;
                   

                                        if (text == "@end")
                                        {
                                            break;
                                        }

                                        //split it up into the different coloums
                                        string[] splitText = text.Split(',');

                                        if (splitText != null && splitText.Length == 3)
                                        {
                                            int time;
                                            int voltage;
                                            bool interpolate;

                                            bool newparse = TimeHelpers.TimeStrToNum(splitText[0].Trim(), out time);
                                            if (!newparse)
                                            {
                                                return false;
                                            }
                                            
                                            if (!int.TryParse(splitText[1].Trim(), NumberStyles.Any, CultureInfo.GetCultureInfo("en"), out voltage))
                                            {
                                                return false;
                                            }
                                           
                                            if (!bool.TryParse(splitText[2].Trim(), out interpolate))
                                            {
                                                return false;
                                            }

                                            PowerModulePatternPoint point = new PowerModulePatternPoint(time, voltage, interpolate);
                                            mParent.mModule.AddPatternPoint(mParent.mModule.Model_GetPort(1).PortName, point, true);
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Any other first line is rejected before anything in the module has changed.
                    success = false;
                }
            }
            else
            {
                // A missing path also returns false with nothing changed; the open dialog in
                // cmdLoadPatterns_Click already requires an existing file.
                success = false;
            }

            return success;
        }
        

        /// <summary>
        /// Writes both point lists into the grids with mInternalEdit raised, so the cell writes and
        /// row removals here do not reach the module through CellValueChanged or RowsRemoved. Times
        /// are shown through TimeHelpers.NumToTimeStr, voltages and flags as stored. For example,
        /// with three grid rows and a two-point list, rows 0 and 1 are overwritten and row 2 is
        /// removed.
        /// </summary>
        private void LoadGrid()
        {
            int index = 0;

            mInternalEdit = true;

            // Existing rows are overwritten in place, rows are added when the list is longer than
            // the grid and dropped when it is shorter. For added rows, the RowsAdded handler then
            // rewrites the number column.
            foreach (PowerModulePatternPoint point in this.m5vPoints)
            {
                if (this.gridPattern5v.Rows.Count > index)
                {
                    // Rows that already exist get the zero-based index in their number column.
                    this.gridPattern5v.Rows[index].Cells[0].Value = index.ToString();
                    this.gridPattern5v.Rows[index].Cells[1].Value = TimeHelpers.NumToTimeStr(point.Time);
                    this.gridPattern5v.Rows[index].Cells[2].Value = point.Voltage;
                    this.gridPattern5v.Rows[index].Cells[3].Value = point.Interpolate;
                }
                else
                {
                    this.gridPattern5v.Rows.Add(new object[] { index.ToString(), TimeHelpers.NumToTimeStr(point.Time), point.Voltage, point.Interpolate });
                }
                index++;
            }
            while (this.gridPattern5v.Rows.Count > index) this.gridPattern5v.Rows.RemoveAt(index);

            // The 12V grid is rebuilt the same way from m12vPoints.
            index = 0;

            foreach (PowerModulePatternPoint point in this.m12vPoints)
            {
                if (this.gridPattern12v.Rows.Count > index)
                {
                    this.gridPattern12v.Rows[index].Cells[0].Value = index.ToString();
                    this.gridPattern12v.Rows[index].Cells[1].Value = TimeHelpers.NumToTimeStr(point.Time);
                    this.gridPattern12v.Rows[index].Cells[2].Value = point.Voltage;
                    this.gridPattern12v.Rows[index].Cells[3].Value = point.Interpolate;
                }
                else
                {
                    this.gridPattern12v.Rows.Add(new object[] { index.ToString(), TimeHelpers.NumToTimeStr(point.Time), point.Voltage, point.Interpolate });
                }
                index++;
            }
            while (this.gridPattern12v.Rows.Count > index) this.gridPattern12v.Rows.RemoveAt(index);
            // The flag is lowered whatever its state on entry. A caller that raised it before
            // reaching here through NotifyGraphRedraw finds it already false afterwards.
            mInternalEdit = false;
        }



        /// <summary>
        /// Places the buttons, grids and scope by hand from the client area. Buttons sit in a
        /// column 12 pixels in from the right edge with 12-pixel gaps: the 12V set from the top,
        /// the 5V set from half the height. Each grid sits left of the buttons at its current
        /// width, and the scope takes the rest on the left. For example, a 1105 by 600 client area
        /// with 52-pixel buttons and 383-pixel grids gives buttons at x 1041, grids at x 646 with
        /// height 282, and a 622 by 282 scope at (12, 12).
        /// </summary>
        void SetControlSizes()
        {
            int halfheight = this.ClientRectangle.Height / 2;

            int buttonx;
            int buttony;

            int gridwidth;
            // gridheight takes the 12V grid's width and is used below as the width of both grids.
            int gridheight = gridPattern12v.Width;

            buttony = 12;
            buttonx = b12vAddPoint.Width + 12;

            //store the width of the columns
            gridwidth = gridPattern12v.Width + 12;
            gridheight = gridPattern12v.Width;

            //12v Controls
            b12vAddPoint.Location = new System.Drawing.Point(this.ClientRectangle.Width - buttonx, buttony);
            buttony += b12vAddPoint.Height + 12;
            b12vDelPoint.Location = new System.Drawing.Point(this.ClientRectangle.Width - buttonx, buttony);
            // The spacing in both button groups uses the add button's height.
            buttony += b12vAddPoint.Height + 12;
            b12vClearAll.Location = new System.Drawing.Point(this.ClientRectangle.Width - buttonx, buttony);

            //5v Controls
            buttony = halfheight + 12;
            b5vAddPoint.Location = new System.Drawing.Point(this.ClientRectangle.Width - buttonx, buttony);
            buttony += b12vAddPoint.Height + 12;
            b5vDelPoint.Location = new System.Drawing.Point(this.ClientRectangle.Width - buttonx, buttony);
            buttony += b12vAddPoint.Height + 12;
            b5vClearAll.Location = new System.Drawing.Point(this.ClientRectangle.Width - buttonx, buttony);

            //Layout the grids
            gridPattern12v.Location = new System.Drawing.Point(this.ClientRectangle.Width - buttonx - Convert.ToInt32(gridwidth), 12);
            // Both grids are 18 pixels shorter than half the client height, and the 5V grid starts
            // 6 pixels below the midpoint.
            gridPattern12v.Size = new System.Drawing.Size(gridheight, halfheight - 18);

            gridPattern5v.Location = new System.Drawing.Point(this.ClientRectangle.Width - buttonx - Convert.ToInt32(gridwidth), (halfheight + 6));
            gridPattern5v.Size = new System.Drawing.Size(gridheight, halfheight - 18);

            //graph size
            scopePattern12v.Location = new System.Drawing.Point(12, 12);
            scopePattern12v.Size = new System.Drawing.Size(this.ClientRectangle.Width - buttonx - Convert.ToInt32(gridwidth) - 24, halfheight - 18);
        }



        /// <summary>
        /// Marks or clears an error on one grid row. It sets the row's ErrorText, the status-strip
        /// label and the row background: light salmon when set, white when cleared. Row must be a
        /// valid row index of Grid. The status label is shared by both grids and shows whatever the
        /// latest call left there.
        /// </summary>
        public void SetGridError(DataGridView Grid, int Row, string Text, bool Set)
        {
           if (Set)
           {
               //Add text to indicate the error
               Grid.Rows[Row].ErrorText = Text;
               striplabelError.Text = Text;
               striplabelError.ForeColor = Color.Red;
               Grid.Rows[Row].DefaultCellStyle.BackColor = Color.LightSalmon;
           }
           else 
           {
               //remove any error text indication
               Grid.Rows[Row].ErrorText = null;
               striplabelError.Text = "-";
               striplabelError.ForeColor = Color.Black;
               Grid.Rows[Row].DefaultCellStyle.BackColor = Color.White;
           }
        }

        /// <summary>
        /// Fills the controls from the module when the form first loads. mIntSetup stays raised
        /// throughout, so the mode and count changes made here are not sent back to the module.
        /// </summary>
        private void PowerPatternEditor_Load(object sender, EventArgs e)
        {
            mIntSetup = true;

            int repeatcount;
            ((TorridonPowerModule)mParent.Module).GetPatternRepeats(out repeatcount, false);
            // A count of 1 selects ONCE, 65535 selects CYCLE, and any other count, such as 10,
            // selects COUNT. Selecting an item raises comboRunMode_SelectedIndexChanged, which
            // resets numericRunCount; each branch below then sets the value again.
            if (repeatcount == 1)
                this.comboRunMode.SelectedItem = "ONCE";
            else if (repeatcount == 65535)
                this.comboRunMode.SelectedItem = "CYCLE";
            else
                this.comboRunMode.SelectedItem = "COUNT";

            //Check to see if device supports output voltage limits
            if (mParent.mModule.Model_OutputVoltageLimit_Present())
            {
                // In demo mode the range is fixed at 1 to 65534 and the count starts at 1, instead
                // of being read from the device.
                if (mParent.mModule.DemoMode) //if emulator module, use default max limit
                {
                    this.numericRunCount.Minimum = 1;
                    this.numericRunCount.Maximum = 65534;
                    this.numericRunCount.Value = 1;
                }
                else  //otherwise use the max values stored by the module
                {
                    // The limits are what port 1's PatternRepeatLimits.GetClosestValue returns for
                    // Int32.MinValue and Int32.MaxValue. The starting count is port 1's current
                    // PatternRepeatCount.
                    this.numericRunCount.Minimum = mParent.mModule.Model_GetPort(1).PatternRepeatLimits.GetClosestValue(Int32.MinValue);
                    this.numericRunCount.Maximum = mParent.mModule.Model_GetPort(1).PatternRepeatLimits.GetClosestValue(Int32.MaxValue);
                    this.numericRunCount.Value = mParent.mModule.Model_GetPort(1).PatternRepeatCount;
                }
            }
            else //if older module then use original value
            {
                // Modules without voltage limits use a range of 0 to 65534, starting from port 1's
                // current count.
                this.numericRunCount.Minimum = 0;
                this.numericRunCount.Maximum = 65534;
                this.numericRunCount.Value = mParent.mModule.Model_GetPort(1).PatternRepeatCount;
            }

            // The labels show the module's port names in upper case, replacing the designer's 12V
            // and 5V.
            lab12V.Text = mParent.mModule.Model_GetPort(0).PortName.ToUpper();
            lab5V.Text = mParent.mModule.Model_GetPort(1).PortName.ToUpper();

            // The grids are filled before layout and redraw; RedrawGraphics fills them once more
            // as part of its refresh.
            LoadGrid();
            SetControlSizes();

            RedrawGraphics(true, true);

            mIntSetup = false;
        }


        /// <summary>
        /// Checks an edited 5V cell before it is committed. Setting e.Cancel keeps the user in the
        /// cell until the value passes. Column 1 needs a parseable time that no other row uses;
        /// column 2 needs an integer within port 1's voltage limit. Other columns pass unchecked.
        /// </summary>
        private void gridPatterns_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            int time, time2, Voltage;
            bool match = false;

            if (e.ColumnIndex == 1)
            {
                bool newparse = TimeHelpers.TimeStrToNum(e.FormattedValue.ToString(), out time);

                foreach (DataGridViewRow row in this.gridPattern5v.Rows)
                {
                    // Each other row's displayed time is parsed for comparison. For example, with
                    // rows holding 1mS and 2mS, typing 2mS into the first row matches the second
                    // row and is rejected as a duplicate.
                    TimeHelpers.TimeStrToNum(row.Cells[1].FormattedValue.ToString(), out time2);

                    if (time == time2 && row.Index != e.RowIndex)
                    {
                        match = true;
                        break;
                    }
                }

                // The parse error takes precedence over the duplicate error. A time equal to
                // Int32.MaxValue is rejected too.
                if (newparse == false || time > Int32.MaxValue - 1)
                {
                    SetGridError(this.gridPattern5v, e.RowIndex, "Invalid Time Value; enter time in form 10uS / 10mS / 10S", true);
                    e.Cancel = true;
                }

                else if (match == true)
                {
                    SetGridError(this.gridPattern5v, e.RowIndex, "Time value is already in use, duplicates are not allowed", true);
                    e.Cancel = true;
                }

                else
                {
                    SetGridError(gridPattern5v, e.RowIndex, null, false);
                }
            }
            else if (e.ColumnIndex == 2)
            {
                bool newparse2 = int.TryParse(e.FormattedValue.ToString(), out Voltage);

                // The limit is what VoltageLimits.GetClosestValue returns for Int32.MaxValue,
                // applied to the absolute value so negative entries face the same bound. For
                // example, with a limit of 5000, -5000 passes and 5001 fails. The parse uses the
                // current culture and plain integer style.
                if (newparse2 == false || Math.Abs(Voltage) > mParent.mModule.Model_GetPort(1).VoltageLimits.GetClosestValue(Int32.MaxValue))
                {
                    SetGridError(this.gridPattern5v, e.RowIndex, "Invalid Voltage Value!; enter integer voltage in mV, maximum: " + mParent.mModule.Model_GetPort(1).VoltageLimits.GetClosestValue(Int32.MaxValue).ToString(), true);
                    e.Cancel = true;
                }
                else
                {
                    SetGridError(this.gridPattern5v, e.RowIndex, null, false);
                }
            }
        }

        /// <summary>
        /// Applies the same rules to the 12V grid, using port 0's voltage limit.
        /// </summary>
        private void gridPattern12v_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            int time, time2, Voltage;
            bool match = false;


            // Any exception during the checks is caught and dropped. e.Cancel then stays false, so
            // the edit is accepted without an error mark.
            try
            {
                if (e.ColumnIndex == 1)
                {
                    bool newparse = TimeHelpers.TimeStrToNum(e.FormattedValue.ToString(), out time);

                    foreach (DataGridViewRow row in this.gridPattern12v.Rows)
                    {


                        TimeHelpers.TimeStrToNum(row.Cells[1].FormattedValue.ToString(), out time2);

                        if (time == time2 && row.Index != e.RowIndex)
                        {
                            match = true;
                            break;
                        }
                    }



                    if (newparse == false || time > Int32.MaxValue - 1)
                    {

                        SetGridError(this.gridPattern12v, e.RowIndex, "Invalid Time Value; enter time in form 10uS / 10mS / 10S", true);
                        e.Cancel = true;
                    }

                    else if (match == true)
                    {
                        SetGridError(this.gridPattern12v, e.RowIndex, "Time value is already in use, duplicates are not allowed", true);
                        e.Cancel = true;
                    }

                    else
                    {
                        SetGridError(this.gridPattern12v, e.RowIndex, null, false);
                    }
                }

                else if (e.ColumnIndex == 2)
                {
                    bool newparse2 = int.TryParse(e.FormattedValue.ToString(), out Voltage);

                    if (newparse2 == false || Math.Abs(Voltage) > mParent.mModule.Model_GetPort(0).VoltageLimits.GetClosestValue(Int32.MaxValue))
                    {
                        SetGridError(this.gridPattern12v, e.RowIndex, "Invalid Voltage Value!; enter integer voltage in mV, maximum: " + mParent.mModule.Model_GetPort(0).VoltageLimits.GetClosestValue(Int32.MaxValue).ToString(), true);
                        e.Cancel = true;

                    }
                    else
                    {
                        SetGridError(this.gridPattern12v, e.RowIndex, null, false);
                    }
                }
            }
            catch
            {
                time = 0;
            }

        }

        /// <summary>
        /// Numbers newly added 5V rows from 1 in their index column. For example, adding one row to
        /// a three-row grid gives RowIndex 3 and writes "4". Writing the cell raises
        /// CellValueChanged, which the code that adds rows keeps silent by raising mInternalEdit
        /// first.
        /// </summary>
        private void gridPatterns_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            for (int index = e.RowIndex; index < (e.RowIndex + e.RowCount); index++)
            {
                gridPattern5v[0, index].Value = (index + 1).ToString();
            }
        }

        /// <summary>
        /// Numbers newly added 12V rows the same way.
        /// </summary>
        private void gridPattern12v_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            for (int index = e.RowIndex; index < (e.RowIndex + e.RowCount); index++)
            {
                gridPattern12v[0, index].Value = (index + 1).ToString();
            }
        }

        /// <summary>
        /// Mirrors user row deletions into port 1's pattern, then refreshes. Points are deleted
        /// from the highest removed index down, so each deletion leaves the lower indices in place;
        /// removing rows 2 to 4 deletes points 4, 3 and 2. Grid row i is taken to be pattern point
        /// i.
        /// </summary>
        private void gridPatterns_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            if (!mInternalEdit)
            {
                //when the last row is deleted the earlier ones stay the same
                for (int i = e.RowIndex + (e.RowCount - 1); i >= e.RowIndex; i--)
                {
                    mParent.mModule.DeletePatternPoint(mParent.mModule.Model_GetPort(1).PortName, i);
                }
                NotifyGraphRedraw();
            }
        }

        /// <summary>
        /// Mirrors 12V row deletions into port 0's pattern the same way.
        /// </summary>
        private void gridPattern12v_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            if (!mInternalEdit)
            {
                //when the last row is deleted the earlier ones stay the same
                for (int i = e.RowIndex + (e.RowCount - 1); i >= e.RowIndex; i--)
                {
                    mParent.mModule.DeletePatternPoint(mParent.mModule.Model_GetPort(0).PortName, i);
                }
                NotifyGraphRedraw();
            }
        }

        /// <summary>
        /// Adds a 0 mV, non-interpolated point after the last 5V row, both to the grid and to port
        /// 1's pattern. The time in microseconds steps by the coarsest whole unit of the last row's
        /// time: 3000000 becomes 4000000, 3000 becomes 4000, and 2500 becomes 2501. An empty grid
        /// starts at 1000, and a last time of 0 counts as whole seconds, giving 1000000.
        /// </summary>
        private void b5vAddPoint_Click(object sender, EventArgs e)
        {
            int newPatternTime = 0;

            // Raised so that the index written by gridPatterns_RowsAdded does not trigger a module
            // update in gridPatterns_CellValueChanged.
            mInternalEdit = true;

            if (this.gridPattern5v.Rows.Count > 0)
            {
                TimeHelpers.TimeStrToNum(gridPattern5v[1, gridPattern5v.Rows.Count - 1].Value.ToString(), out newPatternTime);

                if (newPatternTime % 1000000 == 0)
                {
                    newPatternTime += 1000000; //add 1 second
                }

                else if (newPatternTime % 1000 == 0)
                {
                    newPatternTime += 1000; //add 1 ms
                }

                else
                {
                    newPatternTime += 1; //add 1 us
                }
            }

            else
            {
                newPatternTime += 1000; //add 1 mS
            }

            // "-" is replaced by the row number in gridPatterns_RowsAdded, and NotifyGraphRedraw
            // then rebuilds the grid from m5vPoints.
            gridPattern5v.Rows.Add(new object[] { "-", TimeHelpers.NumToTimeStr(newPatternTime), 0, false });
            mParent.mModule.AddPatternPoint(mParent.mModule.Model_GetPort(1).PortName, new PowerModulePatternPoint(newPatternTime, 0, false), true);
            NotifyGraphRedraw();

            mInternalEdit = false;
        }

        /// <summary>
        /// Adds a point to the 12V grid and port 0 with the same time stepping.
        /// </summary>
        private void b12vAddPoint_Click(object sender, EventArgs e)
        {
            int newPatternTime = 0;

            mInternalEdit = true;

            if (this.gridPattern12v.Rows.Count > 0)
            {
                TimeHelpers.TimeStrToNum(gridPattern12v[1, gridPattern12v.Rows.Count - 1].Value.ToString(), out newPatternTime);

                if (newPatternTime % 1000000 == 0)
                {
                    newPatternTime += 1000000; //add 1 second
                }

                else if (newPatternTime % 1000 == 0)
                {
                    newPatternTime += 1000; //add 1 ms
                }

                else
                {
                    newPatternTime += 1; //add 1 us
                }
            }

            else
            {
                newPatternTime += 1000; //add 1 mS
            }

            gridPattern12v.Rows.Add(new object[] { "-", TimeHelpers.NumToTimeStr(newPatternTime), 0, false });
            mParent.mModule.AddPatternPoint(mParent.mModule.Model_GetPort(0).PortName, new PowerModulePatternPoint(newPatternTime, 0, false), true);
            NotifyGraphRedraw();

            mInternalEdit = false; 
        }

        /// <summary>
        /// Sends an edited 5V row to the module when a cell value is committed. The whole row is
        /// read back and added as a point at its current time, and each module response goes to
        /// mParent.LogCmdResponse. When the time itself changed, the point at the old time is
        /// deleted afterwards.
        /// </summary>
        private void gridPatterns_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            int time = 0;
            int voltage = 0;
            bool interpolate = false;

            bool timeedited = false;

            if (!mInternalEdit)
            {

                if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
                {

                   // oldTime comes from port 1's current pattern at the same index, so grid rows
                   // must match the module's point order.
                   int oldTime = mParent.mModule.Model_GetPort(1).OutputPattern[e.RowIndex].Time;

                     TimeHelpers.TimeStrToNum(gridPattern5v[1, e.RowIndex].Value.ToString(), out time);
                     // Convert.ToInt32 and Convert.ToBoolean work on the cell's string form; a
                     // ticked box reads back as "True".
                     voltage = System.Convert.ToInt32(gridPattern5v[2, e.RowIndex].Value.ToString());
                     interpolate = System.Convert.ToBoolean(gridPattern5v[3, e.RowIndex].Value.ToString());

                     if (e.ColumnIndex == 1 && oldTime != time)
                     {
                         timeedited = true;
                     }

                    mParent.LogCmdResponse(mParent.mModule.AddPatternPoint(mParent.mModule.Model_GetPort(1).PortName, new PowerModulePatternPoint(time, voltage, interpolate), true));

                    if (timeedited == true)
                    {

                        // If the new time is earlier, the old point is deleted at row+1, otherwise
                        // at the row itself. For example, changing row 2 from 5mS to 1mS deletes
                        // index 3, and changing it to 9mS deletes index 2.
                        if (time < oldTime)
                        {
                            mParent.LogCmdResponse(mParent.mModule.DeletePatternPoint(mParent.mModule.Model_GetPort(1).PortName, e.RowIndex + 1));
                        }

                        else
                        {
                            mParent.LogCmdResponse(mParent.mModule.DeletePatternPoint(mParent.mModule.Model_GetPort(1).PortName, e.RowIndex));
                        }
                    }

                    NotifyGraphRedraw();
                }
            }
        }

        /// <summary>
        /// Sends edited 12V rows to port 0 by the same steps.
        /// </summary>
        private void gridPattern12v_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            int time = 0;
            int voltage = 0;
            bool interpolate = false;

            bool timeedited = false;

            if (!mInternalEdit)
            {

                if (e.ColumnIndex >= 0)
                {

                    int oldTime = mParent.mModule.Model_GetPort(0).OutputPattern[e.RowIndex].Time;

                    TimeHelpers.TimeStrToNum(gridPattern12v[1, e.RowIndex].Value.ToString(), out time);
                    voltage = System.Convert.ToInt32(gridPattern12v[2, e.RowIndex].Value.ToString());
                    interpolate = System.Convert.ToBoolean(gridPattern12v[3, e.RowIndex].Value.ToString());

                    if (e.ColumnIndex == 1 && time != oldTime)
                    {
                        timeedited = true;
                    }

                    mParent.LogCmdResponse(mParent.mModule.AddPatternPoint(mParent.mModule.Model_GetPort(0).PortName, new PowerModulePatternPoint(time, voltage, interpolate), true));

                    if (timeedited == true)
                    {

                        if (time < oldTime)
                        {
                            mParent.LogCmdResponse(mParent.mModule.DeletePatternPoint(mParent.mModule.Model_GetPort(0).PortName, e.RowIndex + 1));
                        }

                        else
                        {
                            mParent.LogCmdResponse(mParent.mModule.DeletePatternPoint(mParent.mModule.Model_GetPort(0).PortName, e.RowIndex));
                        }
                    }

                    NotifyGraphRedraw();
                }
            }
        }

        /// <summary>
        /// Deletes the first selected 12V row; gridPattern12v_RowsRemoved removes the matching
        /// module point. Only whole-row selections count, so a selected cell alone brings up the
        /// message instead.
        /// </summary>
        private void b12vDelPoint_Click(object sender, EventArgs e)
        {
            if (this.gridPattern12v.SelectedRows.Count > 0)
            {
                this.gridPattern12v.Rows.RemoveAt(this.gridPattern12v.SelectedRows[0].Index);
            }
            else
            {
                MessageBox.Show("Select an entire row if you want to delete a pattern point", "Nothing to delete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Deletes the first selected 5V row the same way, through gridPatterns_RowsRemoved.
        /// </summary>
        private void b5vDelPoint_Click(object sender, EventArgs e)
        {
            if (this.gridPattern5v.SelectedRows.Count > 0)
            {
                this.gridPattern5v.Rows.RemoveAt(this.gridPattern5v.SelectedRows[0].Index);
            }
            else
            {
                MessageBox.Show("Select an entire row if you want to delete a pattern point", "Nothing to delete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }


    /// <summary>
    /// Commits the interpolate checkbox as soon as it is clicked, so CellValueChanged fires and the
    /// module is updated at once rather than when the cell loses focus.
    /// </summary>
    private void gridPatterns_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (this.gridPattern5v.IsCurrentCellDirty && gridPattern5v.CurrentCell.ColumnIndex == 3) //Check Interpolate Box
            {
                gridPattern5v.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// Does the same for the 12V grid; any exception from the commit is caught and dropped.
        /// </summary>
        private void gridPattern12v_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {

            int time = 0;
            try
            {
                if (this.gridPattern12v.IsCurrentCellDirty && gridPattern12v.CurrentCell.ColumnIndex == 3) //Check Interpolate Box
                {

                    gridPattern12v.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            }

            catch
            {
                time++;
            }
        }

        private void bClose_Click_1(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Clears port 0's pattern in the module, then empties the grid with mInternalEdit raised
        /// so gridPattern12v_RowsRemoved does not delete points one by one. mParent.Update repaints
        /// the parent's invalid areas before the graph redraw.
        /// </summary>
        private void bClear12v_Click(object sender, EventArgs e)
        {
            mInternalEdit = true;
            mParent.mModule.ClearOutputPattern(mParent.mModule.Model_GetPort(0).PortName, true);
            gridPattern12v.Rows.Clear();
            mParent.Update();
            NotifyGraphRedraw();
            mInternalEdit = false;
        }

        /// <summary>
        /// Clears port 1's pattern and the 5V grid by the same steps.
        /// </summary>
        private void bClear5v_Click(object sender, EventArgs e)
        {
            mInternalEdit = true;
            mParent.mModule.ClearOutputPattern(mParent.mModule.Model_GetPort(1).PortName, true);
            gridPattern5v.Rows.Clear();
            mParent.Update();
            NotifyGraphRedraw();
            mInternalEdit = false;

        }

        private void bClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Calls mParent.SyncPatternsFromDevice, then refreshes the scope and grids. LoadGrid runs
        /// inside RedrawGraphics and once more after it.
        /// </summary>
        private void bLoadPattern_Click(object sender, EventArgs e)
        {
            mParent.SyncPatternsFromDevice();
            RedrawGraphics(true, true);
            LoadGrid();
        }

        /// <summary>
        /// Calls mParent.UpdateModulePatterns with the wait cursor shown during the call.
        /// </summary>
        private void bSyncPattern_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            mParent.UpdateModulePatterns();
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Reruns the manual layout on every resize.
        /// </summary>
        private void PowerPatternEditor_Resize(object sender, EventArgs e)
        {
            SetControlSizes();
        }

        /// <summary>
        /// Handles the Done menu item by closing the form.
        /// </summary>
        private void cmoCloseWindow_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// show open file dialog that will open and load a .csv file from the filepath.
        /// If the file does not exist or the user exits it will not overwrite any old points.
        /// </summary>
        private void cmdLoadPatterns_Click(object sender, EventArgs e)
        {
            // The dialog accepts only existing files and offers .pat as the default extension.
            OpenFileDialog fd = new OpenFileDialog();

            fd.AddExtension = true;
            fd.CheckFileExists = true;
            fd.CheckPathExists = true;
            fd.DefaultExt = ".pat";
            fd.DereferenceLinks = true;
            fd.Title = "Select Power Pattern File";
            fd.ValidateNames = true;
            fd.Multiselect = false;
            fd.Filter = "Pattern Files (*.pat)|*.pat|All files (*.*)|*.*";

            if (fd.ShowDialog() == DialogResult.OK)
            {
                // The grids and scope are refreshed on failure too, since a failed load may
                // already have cleared or replaced a port's pattern in the module.
                if (!LoadCsvPowerPattern(fd.FileName))
                {
                    LoadGrid();
                    RedrawGraphics(true, true);
                    MessageBox.Show("File was corrupt or could not be opened", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    LoadGrid();
                    RedrawGraphics(true, true);
                }
            }
        }

        /// <summary>
        /// Show a save file dialog and save the users power pattern 
        /// </summary>
        private void cmdSavePatterns_Click(object sender, EventArgs e)
        {
            //show a save file dialog 
            SaveFileDialog savedialog = new SaveFileDialog();

            savedialog.AddExtension = true;
            savedialog.OverwritePrompt = true;
            savedialog.CheckFileExists = false;
            savedialog.CheckPathExists = true;
            savedialog.DefaultExt = ".pat";
            savedialog.DereferenceLinks = true;
            savedialog.Filter = "Pattern Files (*.pat)|*.pat|All files (*.*)|*.*";
            savedialog.Title = "Select Save Location";

            // OverwritePrompt asks before replacing an existing file, and a cancelled dialog saves
            // nothing.
            if (savedialog.ShowDialog() == DialogResult.OK)
            {

                //Try to make a new .csv file where the user chose, if it fails throw an error
                if (!SaveCsvPowerPattern(savedialog.FileName))
                {
                    MessageBox.Show("File path invalid or could not be created", "Export Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Toggles the check mark by hand, then redraws so RedrawGraphics picks either the repeat
        /// count or 1.
        /// </summary>
        private void cmdShowRepeats_Click(object sender, EventArgs e)
        {
            if (cmdShowRepeats.Checked) //If we are currently checked then toggle off
            {
                cmdShowRepeats.Checked = false;
            }

            else
            {
                cmdShowRepeats.Checked = true;
            }

            RedrawGraphics(true, true);
        }

  

        /// <summary>
        /// Applies the chosen repeat mode. COUNT enables the count and resets it to 1, CYCLE locks
        /// it at numericRunCount.Maximum, and any other text, ONCE included, locks it at 1. The
        /// scope's mIsCount is true only for COUNT. Changing Value raises
        /// numericRunCount_ValueChanged, which sends the count unless mIntSetup is raised; no event
        /// fires if the value is already the target.
        /// </summary>
        private void comboRunMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            
            string s = comboRunMode.Text;

            switch (s)
            {
                case "COUNT":
                    numericRunCount.Enabled = true;
                    numericRunCount.Value = 1;
                    scopePattern12v.mIsCount = true;
                    break;

                case "CYCLE":
                    numericRunCount.Enabled = false;
                    // For example, with the Maximum of 65534 set in demo mode by
                    // PowerPatternEditor_Load, CYCLE sets the count to 65534.
                    numericRunCount.Value = (int)numericRunCount.Maximum;  //set value to max
                    scopePattern12v.mIsCount = false;
                    break;

                default:
                    numericRunCount.Enabled = false;
                    numericRunCount.Value = 1;
                    scopePattern12v.mIsCount = false;
                    break;
            }

            RedrawGraphics(true, true);
        }

        /// <summary>
        /// Outside setup, every count change is sent through SetPatternRepeats on the parent's
        /// Module cast to TorridonPowerModule. The response is logged, and the scope is redrawn
        /// with the new repeat count.
        /// </summary>
        private void numericRunCount_ValueChanged(object sender, EventArgs e)
        {
            if (!mIntSetup)
            {
                mParent.LogCmdResponse(((TorridonPowerModule)mParent.Module).SetPatternRepeats((int)numericRunCount.Value));
                RedrawGraphics(true, true);
            }
        }
    }
}
