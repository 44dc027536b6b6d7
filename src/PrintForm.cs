/*
 * Shows a DataTable in a read-only grid and lets the user save it as a comma-separated file or
 * print it through a preview. The constructor binds the table. The Print button opens a printer
 * dialog and then a preview, and the preview drives printDocument's BeginPrint and PrintPage
 * handlers. BeginPrint resets the shared paging fields and sums the column widths. PrintPage
 * scales the columns to the page margins on its first call, prints rows from _row onward until one
 * no longer fits, and requests another page, keeping its position in _row between calls.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Drawing.Printing;

namespace F500BacNetEvaluation
{
    /// <summary>
    /// PrintForm - class to hold data to print
    /// <note>
    /// PrintForm class group all the class memebers which required
    /// to print the BACnet logs
    /// </note>
    /// </summary>
    public partial class PrintForm : Form
    {
        #region Class Globals

        /// <summary>
        /// Layout cached across PrintPage calls. Column left edges and widths are filled on the
        /// first page and reused for every later page, so all pages share one column layout.
        /// </summary>
        private StringFormat _stringFormat;
        private ArrayList _columnLefts;
        private ArrayList _columnWidths;
        private int _cellHeight;
        private int _totalWidth;

        /// <summary>
        /// _row is the next grid row to print and carries over from page to page. _newPage makes
        /// the next printed row draw the title, date and header band first. _firstPage limits the
        /// column layout to the first call.
        /// </summary>
        private int _row;
        private bool _firstPage;
        private bool _newPage;
        private int _headerHeight;

        /// <summary>
        /// Binding the table creates one grid column per DataTable column, which is why the loop
        /// can index grid columns by the table's column count. Each column is set to Fill so that
        /// together they share the grid's width.
        /// </summary>
        public PrintForm(DataTable dataSource, DataGridViewColumnCollection columns)
        {
            InitializeComponent();
            _columnLefts = new ArrayList();
            _columnWidths = new ArrayList();
            dgPrintGrid.DataSource = dataSource;
            for (int index = 0; index < dataSource.Columns.Count; index++)
            {
                dgPrintGrid.Columns[index].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
        }

        /// <summary>
        /// Clearing the selection on every change keeps any cell from staying highlighted.
        /// </summary>
        private void dgPrintGrid_SelectionChanged(object sender, EventArgs e)
        {
            dgPrintGrid.ClearSelection();
        }

        private void print_Click(object sender, EventArgs e)
        {
            try
            {
                using PrintDialog printDialog = new PrintDialog();
                printDialog.Document = this.printDocument;
                printDialog.UseEXDialog = true;

                // Confirming the printer dialog applies the chosen printer to printDocument, and
                // only then is a preview opened. Output is sent to the printer from the preview's
                // own print button, and rendering the preview already runs BeginPrint and
                // PrintPage.
                if (DialogResult.OK == printDialog.ShowDialog())
                {
                    this.printDocument.DocumentName = "Test Page Print";
                    using PrintPreviewDialog ppd = new PrintPreviewDialog();
                    ppd.Document = printDocument;
                    ppd.ShowDialog();
                }
            }
            catch(Exception exceptionObject)
            {
                Messages.Show(Messages.PRINT_FAILED + Environment.NewLine + exceptionObject.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void printDocument_BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            try
            {
                _stringFormat = new StringFormat();
                _stringFormat.Alignment = StringAlignment.Near;
                _stringFormat.LineAlignment = StringAlignment.Center;
                _stringFormat.Trimming = StringTrimming.EllipsisCharacter;

                // BeginPrint runs before every rendering of the document, for the preview and
                // again for a real print, so each paging field is reset here. Without the reset, a
                // second run would start at the row where the previous one ended and would append
                // to the column lists.
                _columnLefts.Clear();
                _columnWidths.Clear();
                _cellHeight = 0;
                _headerHeight = 0;
                _row = 0;
                _firstPage = true;
                _newPage = true;

                // Calculating Total Widths
                _totalWidth = 0;
                // This total is the divisor in PrintPage's scaling. For example, grid columns of
                // 100 and 300 pixels give 400.
                foreach (DataGridViewColumn dgvGridCol in dgPrintGrid.Columns)
                {
                    _totalWidth += dgvGridCol.Width;
                }
            }
            catch (Exception exceptionObject)
            {
                Messages.Show(Messages.PRINT_FAILED + Environment.NewLine + exceptionObject.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }     

        private void printDocument_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            try
            {
                int left = e.MarginBounds.Left;
                int top = e.MarginBounds.Top;
                bool more = false;
                int columnWidth = 0;

                // For the first page to print set the cell width and header height
                if (_firstPage)
                {
                    foreach (DataGridViewColumn dgvGridCol in dgPrintGrid.Columns)
                    {
                        double columnWidthPercentage = (double)dgvGridCol.Width / (double)_totalWidth * _totalWidth;
                        // Scales each grid column to its share of the printable width. With grid
                        // widths 100 and 300 (total 400) and a margin width of 650, the widths are
                        // floor(162.5) = 162 and floor(487.5) = 487. Flooring keeps the sum at or
                        // below the margin width.
                        columnWidth = (int)Math.Floor(columnWidthPercentage * ((double)e.MarginBounds.Width / (double)_totalWidth));

                        // The tallest header text sets the header height of every column.
                        this._headerHeight = Math.Max(this._headerHeight, (int)e.Graphics.MeasureString(dgvGridCol.HeaderText, dgvGridCol.InheritedStyle.Font, columnWidth).Height + 11);

                        // Save width and height of headres
                        _columnLefts.Add(left);
                        _columnWidths.Add(columnWidth);
                        left += columnWidth;
                    }
                }
                // Loop till all the grid rows not get printed
                while (_row <= dgPrintGrid.Rows.Count - 1)
                {
                    DataGridViewRow GridRow = dgPrintGrid.Rows[_row];

                    // create cell height
                    _cellHeight = GridRow.Height + 5;
                    int columnIndex = 0;

                    // check whether the cell content can fit in print page or not if not send to new page.
                    if (top + _cellHeight >= e.MarginBounds.Height + e.MarginBounds.Top)
                    {
                        this._newPage = true;
                        _firstPage = false;
                        more = true;
                        break;
                    }

                    // Check wheter it is new page or not and print the headers accordingly.
                    if (this._newPage)
                    {
                        // print grid tiltle
                        e.Graphics.DrawString(Messages.PRINT_PAGE_HEADER, new Font(dgPrintGrid.Font, FontStyle.Bold), Brushes.Black, e.MarginBounds.Left, (e.MarginBounds.Top - e.Graphics.MeasureString(Messages.PRINT_PAGE_HEADER, new Font(dgPrintGrid.Font, FontStyle.Bold), e.MarginBounds.Width).Height - 13));

                        // print current date
                        String strDate = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString();
                        // Title and date both sit above the top margin. Their y is the margin top
                        // minus the title's measured height minus 13, so they share one line. The
                        // date's x is the right edge of the margin minus the date's own measured
                        // width, which right-aligns it.
                        e.Graphics.DrawString(strDate, new Font(dgPrintGrid.Font, FontStyle.Bold), Brushes.Black, e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(strDate, new Font(dgPrintGrid.Font, FontStyle.Bold), e.MarginBounds.Width).Width), e.MarginBounds.Top - e.Graphics.MeasureString(Messages.PRINT_PAGE_HEADER, new Font(dgPrintGrid.Font, FontStyle.Bold), e.MarginBounds.Width).Height - 13);

                        // On every page the header band starts at the top margin, and rows follow
                        // from top plus _headerHeight.
                        top = e.MarginBounds.Top;

                        // print header cells
                        foreach (DataGridViewColumn GridCol in dgPrintGrid.Columns)
                        {
                            // print header colour
                            e.Graphics.FillRectangle(new SolidBrush(Color.LightGray), new Rectangle((int)_columnLefts[columnIndex], top, (int)_columnWidths[columnIndex], this._headerHeight));

                            // print border
                            e.Graphics.DrawRectangle(Pens.Black, new Rectangle((int)_columnLefts[columnIndex], top, (int)_columnWidths[columnIndex], this._headerHeight));

                            // print cell text
                            e.Graphics.DrawString(GridCol.HeaderText, GridCol.InheritedStyle.Font, new SolidBrush(GridCol.InheritedStyle.ForeColor), new RectangleF((int)_columnLefts[columnIndex], top, (int)_columnWidths[columnIndex], this._headerHeight), _stringFormat);

                            columnIndex++;
                        }
                        this._newPage = false;
                        top += _headerHeight;
                    }

                    // Reset so that the cell loop indexes the cached column lists from the first
                    // column again.
                    columnIndex = 0;

                    // print grid cells
                    foreach (DataGridViewCell Cel in GridRow.Cells)
                    {
                        // Should not print null cell values
                        if (Cel.Value != null)
                        {
                            // print cell value text
                            e.Graphics.DrawString(Cel.Value.ToString(), Cel.InheritedStyle.Font, new SolidBrush(Cel.InheritedStyle.ForeColor), new RectangleF((int)_columnLefts[columnIndex], top, (int)_columnWidths[columnIndex], _cellHeight), _stringFormat);
                        }

                        // print cell borders
                        e.Graphics.DrawRectangle(Pens.Black, new Rectangle((int)_columnLefts[columnIndex], top, (int)_columnWidths[columnIndex], this._cellHeight));
                        columnIndex++;
                    }
                    _row++;
                    top += _cellHeight;
                }

                // print remaining sheets
                if (more == true)
                {
                    // Setting HasMorePages to true makes the print system call PrintPage again,
                    // and the next call resumes at _row with _newPage set.
                    e.HasMorePages = true;
                }
                else
                {
                    e.HasMorePages = false;
                }
            }
            catch(Exception exceptionObject)
            {
                // When an exception occurs, HasMorePages stays at its default of false, so the job
                // ends after this page.
                Messages.Show(Messages.PRINT_FAILED + Environment.NewLine + exceptionObject.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // AllowUserToAddRows is false, so Rows.Count counts only data rows and no blank
            // new-row line is saved.
            if(dgPrintGrid.Rows.Count > 0)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = Messages.FORMAT_LOG_FILE;
                // Takes the name fixed when Messages was initialized, not the time of this click.
                saveFileDialog.FileName = Messages.NAME_SAVE_FILE;

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // An existing file at the chosen path is deleted first. WriteAllLines then
                    // creates the file fresh; a file that cannot be deleted is reported and left.
                    if (File.Exists(saveFileDialog.FileName))
                    {
                        try
                        {
                            File.Delete(saveFileDialog.FileName);
                        }
                        catch (Exception ex)
                        {
                            Messages.Show(Messages.ERR_SAVE_FILE + Environment.NewLine + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }

                    try
                    {
                        int colCount = dgPrintGrid.Columns.Count;
                        string columns = "";
                        // One slot for the header line plus one per grid row.
                        string[] dataArrays = new string[dgPrintGrid.Rows.Count + 1];

                        // Add headers data to first position
                        for (int i = 0; i < colCount; i++)
                        {
                            columns += dgPrintGrid.Columns[i].HeaderText.ToString() + ",";
                        }
                        // The slot starts as null, and concatenating onto null gives just the
                        // header text.
                        dataArrays[0] += columns;

                        // Add every row data in record
                        for (int i = 1; (i - 1) < dgPrintGrid.Rows.Count; i++)
                        {
                            for (int j = 0; j < colCount; j++)
                            {
                                // Values are written as they are, unquoted, and every line ends
                                // with a comma after its last field. A value that itself contains
                                // a comma becomes an extra field, and a cell whose Value is null
                                // throws here and is reported by the catch below.
                                dataArrays[i] = dataArrays[i] + dgPrintGrid.Rows[i - 1].Cells[j].Value.ToString() + ",";
                            }
                        }
                        // Encoding.UTF8 writes a byte-order mark at the start of the file,
                        // followed by one line per array slot.
                        File.WriteAllLines(saveFileDialog.FileName, dataArrays, UTF8Encoding.UTF8);
                        Messages.Show(Messages.FILE_SAVE_SUCCESS, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch(Exception exceptionObject)
                    {
                        Messages.Show(Messages.ERR_SAVE_FILE + Environment.NewLine + exceptionObject.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }                    
                }
            }
            else
            {
                Messages.Show(Messages.NO_SAVE_DATA, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void PrintForm_Load(object sender, EventArgs e)
        {
            dgPrintGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
            // Under Mono a column's inherited style leaves out the grid's font and colour, which the
            // header print uses; the columns are made again when the form shows, so they are set here.
            foreach (DataGridViewColumn column in dgPrintGrid.Columns)
                column.DefaultCellStyle = dgPrintGrid.DefaultCellStyle;
        }

        #endregion
    }
}
