/*
 * Each fact stands alone and builds its own objects, so they can run in any order; the hex fact
 * writes a plain Intel HEX file and a crypted package of it into a fresh temporary folder and
 * needs both to load the same memory image.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renmeza.Support.Progress;
using Renmeza.Torridon.Bootload.Firmware;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.QfwFile;
using Renmeza.Torridon.QfwHeader;
using Xunit;

namespace Renmeza.Tests
{
    public class LibraryRulesTests
    {
        [Fact]
        public void ProgressNestsSubTasksAndNeverPasses100()
        {
            var p = new ProgressUpdateInfo();
            p.AddProgress(5);       // top level has no steps
            p.EndSubTask();         // none open
            Assert.Equal(0, p.Percent);

            p.StartSubTask(25);
            p.StartSubTask(4, 100);
            p.AddProgress(2);
            // The inner task's four steps span the whole of the enclosing 25, so two steps give
            // 2/4 × 25 = 12.5.
            Assert.Equal(12.5, p.Percent);
            p.EndSubTask();
            p.EndSubTask();
            Assert.Equal(25, p.Percent);

            // From 25, a span of 75 reaches 100, and the overshoot of 1000 steps and the later
            // span of 50 must leave Percent at 100.
            p.StartSubTask(10, 75);
            p.AddProgress(1000);
            p.EndSubTask();
            p.StartSubTask(1, 50);
            p.AddProgress(1);
            Assert.Equal(100, p.Percent);
        }

        // A data record of 16 bytes at Address, with its checksum.
        static string Record(int Address)
        {
            byte[] data = Enumerable.Range(0, 16).Select(k => (byte)(Address + k * 7)).ToArray();
            // Intel HEX checksum: byte count, both address bytes, record type 00 and the data are
            // summed, and the low byte of the negated sum is appended.
            int sum = 16 + (Address >> 8) + (Address & 0xFF) + data.Sum(b => b);
            return ":10" + Address.ToString("X4") + "00" + string.Concat(data.Select(b => b.ToString("X2"))) + ((byte)-sum).ToString("X2");
        }

        [Fact]
        public void HexFileReadsTheSamePlainAndCrypted()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string hex = Path.Combine(dir, "fw.hex"), qfw = Path.Combine(dir, "fw.qfw");
            // Twenty records, so lines from 17 on are crypted in the package.
            var lines = new List<string>(Enumerable.Range(0, 20).Select(i => Record(0x100 + i * 16)));
            // The type 04 record sets the upper address to 0x0030, so the one-byte record 0x22
            // lands at 0x300000, read as the first config word.
            lines.Add(":020000040030CA");
            lines.Add(":0100000022DD");
            lines.Add(":00000001FF");
            File.WriteAllLines(hex, lines);
            Assert.True(FwQfwFile.CreateFile(hex, FWHeaderInfo.ParseRenmezaFWHeader("1,1.00,Test", "QTL0000", "CryptCode=true"), qfw));
            Assert.NotEqual(lines[18], File.ReadAllLines(qfw)[3 + 18]);

            var images = new List<byte[]>();
            foreach (string path in new[] { hex, qfw })
            {
                var reader = new HexInterpreter(path);
                var pic = new VirtualPic(VirtualPic.TargetChipType.PIC18F4550);
                Assert.Equal(1u, reader.ReadHEX(ref pic));
                Assert.True(reader.IsValid);
                Assert.Equal(new byte[] { 0x22, 0xFF }, pic.ConfigWords.Take(2));
                images.Add(pic.ProgMem);
            }
            // Record 18 starts at 0x220, and its byte 3 is (0x220 + 21) & 0xFF = 0x35.
            Assert.Equal((0x100 + 18 * 16 + 3 * 7) & 0xFF, images[0][0x100 + 18 * 16 + 3]);
            Assert.Equal(0xFF, images[0][0xFF]);
            Assert.Equal(images[0], images[1]);
        }

        [Fact]
        public void FpgaVersionsCompareUpperThenLower()
        {
            var v30 = new FpgaVersionNumber("3.0");
            Assert.True(new FpgaVersionNumber("2.9").LessThan(v30));
            // The lower part compares as a number, so 10 is above 9.
            Assert.True(new FpgaVersionNumber("3.9").LessThan(new FpgaVersionNumber("3.10")));
            Assert.False(v30.LessThan(new FpgaVersionNumber("3")));
            // "3" reads as 3.0.
            Assert.True(v30.LessOrEqual(new FpgaVersionNumber("3")));
            Assert.False(new FpgaVersionNumber("4.0").LessOrEqual(new FpgaVersionNumber("3.99")));
            Assert.True(new FpgaVersionNumber("x").LessThan(new FpgaVersionNumber("0.0")));
        }

        [Fact]
        public void SettingsGroupFromABadListFindsNothing()
        {
            // A line without '=' gives no settings, so no key is found.
            Assert.Null(new Renmeza.Support.CSV.SettingsGroup("no value").GetValue("no value"));
        }

        [Fact]
        public void TreeGridImageCellWithoutValueShowsColumnNullValue()
        {
            var blank = new System.Drawing.Bitmap(1, 1);
            var grid = new Renmeza.Controls.TreeGrid.TreeGridView();
            grid.Columns.Add(new System.Windows.Forms.DataGridViewImageColumn());
            grid.Columns[0].DefaultCellStyle.NullValue = blank;
            grid.Nodes.Add();
            // A cell holding no value formats to its column's NullValue, the same instance.
            Assert.Same(blank, grid.Rows[0].Cells[0].FormattedValue);
        }
    }
}
