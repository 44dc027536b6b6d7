/*
 * Drives the print form over a three-column device table through its Save button and its print
 * document. Save answers the save dialog inside Ui.Answering, so each test gets the texts of the
 * message boxes shown. The print test renders the pages to images and checks them by their pixels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace F500BacNetEvaluation.Tests
{
    public class PrintFormTests : SettingsTest
    {
        /// <summary>
        /// Row n holds 5+n, 1001+n and 1500+n, so Open(2) gives the two rows the CSV test expects;
        /// showing the form creates the handles that clicking and BeginInvoke need.
        /// </summary>
        private static PrintForm Open(int rows)
        {
            DataTable table = new DataTable();
            table.Columns.Add(Messages.NAME_COL_MAC_ADDRESS);
            table.Columns.Add(Messages.NAME_COL_OLD_ADDRESS);
            table.Columns.Add(Messages.NAME_COL_NEW_ADDRESS);
            for (int row = 0; row < rows; row++)
                table.Rows.Add((5 + row).ToString(), (1001 + row).ToString(), (1500 + row).ToString());
            PrintForm printForm = new PrintForm(table, new DataGridView().Columns);
            printForm.Show();
            return printForm;
        }

        /// <summary>
        /// Clicks Save and saves to the file in the save dialog; returns the messages shown.
        /// </summary>
        private static List<string> Save(PrintForm printForm, string file)
        {
            return Ui.Answering(() => Ui.Field<Button>(printForm, "btnSave").PerformClick(), dialog =>
            {
                // Single needs exactly one combo box whose text ends in .csv without starting with
                // CSV; that box takes the file name.
                Control fileName = dialog.Controls.OfType<ComboBox>().Single(box => box.Text.EndsWith(".csv") && !box.Text.StartsWith("CSV"));
                fileName.Text = file;
                // Posted, so the tick handler returns before the dialog closes and the save goes
                // on.
                dialog.BeginInvoke((MethodInvoker)dialog.Controls.OfType<Button>().Single(button => button.Text == "Save").PerformClick);
            });
        }

        [Fact]
        public void SaveWritesTheRowsAsCsv()
        {
            string file = Path.Combine(Folder, "report.csv");
            PrintForm printForm = Open(2);

            var messages = Save(printForm, file);

            Assert.Equal(new[] { Messages.FILE_SAVE_SUCCESS }, messages);
            // Every line, the header included, ends with a comma.
            Assert.Equal(new[] { "MAC Address,Old Device ID,New Device ID,", "5,1001,1500,", "6,1002,1501," }, File.ReadAllLines(file));
        }

        [Fact]
        public void SaveOverAFileThatCannotBeDeletedShowsTheFailure()
        {
            string file = Path.Combine(Folder, "report.csv");
            File.WriteAllText(file, "old");
            PrintForm printForm = Open(2);
            // An immutable file cannot be deleted, as a file that another program holds open.
            Process.Start("chattr", "+i " + file).WaitForExit();
            List<string> messages;
            try
            {
                messages = Save(printForm, file);
            }
            finally
            {
                // Cleared even if Save throws, so Dispose can delete the folder.
                Process.Start("chattr", "-i " + file).WaitForExit();
            }

            // Only the error message and its line break are checked, and the old content must
            // survive.
            Assert.StartsWith(Messages.ERR_SAVE_FILE + Environment.NewLine, messages.Last());
            Assert.Equal("old", File.ReadAllText(file));
        }

        [Fact]
        public void SaveWithoutRowsShowsItsMessage()
        {
            PrintForm printForm = Open(0);

            // Any modal dialog fails the test, so an empty table is refused before a save dialog
            // opens.
            var messages = Ui.Answering(() => Ui.Field<Button>(printForm, "btnSave").PerformClick(), dialog => Assert.Fail("No dialog expected"));

            Assert.Equal(new[] { Messages.NO_SAVE_DATA }, messages);
        }

        [Fact]
        public void LongTablePrintsOnSeveralPagesEachWithTheHeaderRow()
        {
            PrintForm printForm = Open(80);
            PrintDocument document = Ui.Field<PrintDocument>(printForm, "printDocument");
            PreviewPrintController preview = new PreviewPrintController();
            // The preview controller draws each page into an image instead of printing it.
            document.PrintController = preview;

            Assert.Empty(Ui.Answering(document.Print));

            PreviewPageInfo[] pages = preview.GetPreviewPageInfo();
            Assert.True(pages.Length > 1);
            // This point, three pixels inside the top left margin, must be light gray on every
            // page, so the header row starts each page.
            Point header = new Point(document.DefaultPageSettings.Margins.Left + 3, document.DefaultPageSettings.Margins.Top + 3);
            foreach (Bitmap page in pages.Select(info => (Bitmap)info.Image))
            {
                Assert.Equal(Color.LightGray.ToArgb(), page.GetPixel(header.X, header.Y).ToArgb());
                // The header text is drawn in the grid's blue.
                Assert.Contains(Enumerable.Range(0, 15).SelectMany(y => Enumerable.Range(0, 100).Select(x => page.GetPixel(header.X + x, header.Y + y))), pixel => pixel.B > pixel.R + 100);
            }
        }
    }
}
