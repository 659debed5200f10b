using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace TestMonkey
{
    /// <summary>
    /// Imports custom pin bounce patterns (*.bounce files: a run of 1 and 0 characters, one per bounce
    /// step) into the shared "Bounce Patterns" folder, and reads a stored pattern back by name.
    /// </summary>
    public class UserBounceEdit : Form
    {
        private static string PatternFolder
        {
            get { return Path.Combine(Application.CommonAppDataPath, "Bounce Patterns"); }
        }

        public UserBounceEdit()
        {
            Text = "Import Custom Patterns";
        }

        public new DialogResult ShowDialog()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Bounce patterns (*.bounce)|*.bounce";
                dialog.Multiselect = true;
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    Directory.CreateDirectory(PatternFolder);
                    foreach (string file in dialog.FileNames)
                        File.Copy(file, Path.Combine(PatternFolder, Path.GetFileName(file)), true);
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the named pattern's bits, or null when no such pattern is stored.
        /// </summary>
        public static bool[] GetPatternData(string PatternName)
        {
            string path = Path.Combine(PatternFolder, PatternName + ".bounce");
            if (!File.Exists(path))
                return null;
            List<bool> bits = new List<bool>();
            foreach (char c in File.ReadAllText(path))
            {
                if (c == '0' || c == '1')
                    bits.Add(c == '1');
            }
            return bits.ToArray();
        }
    }
}
