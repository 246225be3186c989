/*
 * Tests the template writer end to end, with each test working in its own temporary directory. A
 * test builds an .xls template, a comma-separated job text file and blank pictures using NPOI and
 * System.Drawing. It then runs createExcelFile, createExcelFileNew or copySheet, reopens the
 * written workbook, and asserts on cell text, styles, merged regions, hidden rows and picture
 * anchors. Positions in the job text are 1-based while NPOI indices are 0-based, so job line
 * "3,1,3,1,Alpha" is checked at row index 2, column index 0.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ClassOperateExcel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using Xunit;

namespace ClassOperateExcel.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own directory and writer,
    /// and files never carry over from one test to the next.
    /// </summary>
    public class ExcelTemplateWriterTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps repeated or parallel runs from sharing files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "coe-" + Guid.NewGuid().ToString("N"));
        readonly ExcelTemplateWriter writer = new ExcelTemplateWriter();

        public ExcelTemplateWriterTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The delete is recursive, so templates, pictures, job text and outputs all go with
            // the directory.
            Directory.Delete(dir, true);
        }

        string PathOf(string name)
        {
            return Path.Combine(dir, name);
        }

        // A title row, a styled template row, the marker row and a footer, each 20pt high in
        // columns 10 characters wide.
        string MakeTemplate()
        {
            HSSFWorkbook wb = new HSSFWorkbook();
            ISheet sheet = wb.CreateSheet("Template");
            ICellStyle style = wb.CreateCellStyle();
            style.BorderBottom = BorderStyle.Thick;
            // The null entry leaves row 1 without text; that row carries only the thick bottom
            // border, and the tests expect inserted rows to copy its style.
            string[] firstCells = { "Title", null, "#", "Footer" };
            for (int r = 0; r < 4; r++)
            {
                IRow row = sheet.CreateRow(r);
                row.HeightInPoints = 20;
                if (firstCells[r] != null)
                    row.CreateCell(0).SetCellValue(firstCells[r]);
            }
            for (int c = 0; c < 4; c++)
            {
                // Widths are in 1/256 of a character, so 10 * 256 is ten characters; the
                // existing-workbook test checks that this value survives the copy.
                sheet.SetColumnWidth(c, 10 * 256);
                sheet.GetRow(1).CreateCell(c).CellStyle = style;
            }
            return Save(wb, "template.xls");
        }

        string Save(HSSFWorkbook wb, string name)
        {
            using (FileStream fs = File.Create(PathOf(name)))
                wb.Write(fs);
            return PathOf(name);
        }

        string MakePicture(string name, int width, int height)
        {
            // The bitmap is blank and saved as PNG data whatever extension the name carries, so
            // only its width-to-height ratio affects the anchors.
            using (Bitmap bmp = new Bitmap(width, height))
                bmp.Save(PathOf(name), ImageFormat.Png);
            return PathOf(name);
        }

        string MakeText(params string[] lines)
        {
            // Every call writes the same data.txt, so a later call replaces the job text of an
            // earlier one.
            File.WriteAllLines(PathOf("data.txt"), lines);
            return PathOf("data.txt");
        }

        // Header: the template row is row 2, two rows go in after it, rows merge up to column 4.
        string MakeJobText()
        {
            // The picture here is ten times wider than high. The fourth line names a file that is
            // never created, and AssertFilled expects its path as plain cell text. The last line
            // puts [Merge] at column 1 of row 4, which is expected to merge column indices 1 to 3.
            return MakeText("3,2,4", "3,1,3,1,Alpha", "3,2,3,2," + MakePicture("wide.png", 200, 20),
                "4,1,4,1," + PathOf("missing.png"), "4,1,4,1,[Merge]");
        }

        static HSSFWorkbook Open(string path)
        {
            // The workbook is read in the constructor, so the stream can close as soon as the
            // constructor returns.
            using (FileStream fs = File.OpenRead(path))
                return new HSSFWorkbook(fs);
        }

        static string Text(ISheet sheet, int row, int col)
        {
            return sheet.GetRow(row).GetCell(col).StringCellValue;
        }

        static HSSFClientAnchor PictureAnchor(ISheet sheet, int index)
        {
            // The picture tests put exactly one picture on the sheet, so index 0 is that picture.
            HSSFPatriarch patriarch = (HSSFPatriarch)sheet.DrawingPatriarch;
            return (HSSFClientAnchor)((HSSFPicture)patriarch.Children[index]).Anchor;
        }

        // The wide picture fills the cell's width and sits in the middle of its height.
        static void AssertWidePictureCentred(HSSFClientAnchor anchor)
        {
            // Offsets run from 0 to 1023 across a column and from 0 to 255 down a row. The picture
            // must stay inside the cell at row index 2, column index 1 and span its full width.
            // For example, a picture 41 units high gives Dy1 = (255 - 41) / 2 = 107.
            Assert.Equal(new[] { 1, 2, 1, 2 }, new[] { anchor.Col1, anchor.Row1, anchor.Col2, anchor.Row2 });
            Assert.Equal(0, anchor.Dx1);
            Assert.Equal(1023, anchor.Dx2);
            Assert.True(anchor.Dy1 > 0);
            Assert.Equal((255 - (anchor.Dy2 - anchor.Dy1)) / 2, anchor.Dy1);
        }

        // Filled sheet: rows 3 and 4 inserted with the template's styles, the marker row moved to 5
        // and hidden with the template row, the footer on row 6.
        static void AssertFilled(ISheet sheet, string missingPicture)
        {
            Assert.Equal("Alpha", Text(sheet, 2, 0));
            Assert.Equal(missingPicture, Text(sheet, 3, 0));
            // Column 3 of row 3 gets no job value, so its thick border can only come from the
            // template row's style.
            Assert.Equal(BorderStyle.Thick, sheet.GetRow(3).GetCell(3).CellStyle.BorderBottom);
            CellRangeAddress merged = sheet.GetMergedRegion(0);
            // The order is first row, last row, first column, last column.
            Assert.Equal(new[] { 3, 3, 1, 3 }, new[] { merged.FirstRow, merged.LastRow, merged.FirstColumn, merged.LastColumn });
            Assert.True(sheet.GetRow(1).ZeroHeight);
            Assert.True(sheet.GetRow(4).ZeroHeight);
            Assert.False(sheet.GetRow(2).ZeroHeight);
            Assert.Equal("#", Text(sheet, 4, 0));
            AssertWidePictureCentred(PictureAnchor(sheet, 0));
        }

        [Fact]
        public void CreateExcelFileFillsTheTemplateIntoANewWorkbook()
        {
            // The footer moves from row 3 to row 5 because two rows are inserted above it.
            writer.createExcelFile(MakeTemplate(), MakeJobText(), PathOf("out.xls"));

            ISheet sheet = Open(PathOf("out.xls")).GetSheetAt(0);
            AssertFilled(sheet, PathOf("missing.png"));
            Assert.Equal("Footer", Text(sheet, 5, 0));
        }

        [Fact]
        public void TallPictureIsCentredAcrossTheCellAndMergeWithoutMergeColumnIsText()
        {
            // The picture is ten times taller than wide, so it is expected to fill the row's
            // height and be centred across the column. The header has no third field, so [Merge]
            // has no merge column and stays as text.
            writer.createExcelFile(MakeTemplate(), MakeText("3,1", "3,2,3,2," + MakePicture("tall.jpg", 20, 200), "3,3,3,3,[Merge]"), PathOf("out.xls"));

            ISheet sheet = Open(PathOf("out.xls")).GetSheetAt(0);
            HSSFClientAnchor anchor = PictureAnchor(sheet, 0);
            // These assertions mirror AssertWidePictureCentred with the axes swapped.
            Assert.Equal(0, anchor.Dy1);
            Assert.Equal(255, anchor.Dy2);
            Assert.True(anchor.Dx1 > 0);
            Assert.Equal((1023 - (anchor.Dx2 - anchor.Dx1)) / 2, anchor.Dx1);
            Assert.Equal("[Merge]", Text(sheet, 2, 2));
            Assert.Equal(0, sheet.NumMergedRegions);

            // Table length 1 names no template row, so no row is inserted or hidden.
            writer.createExcelFile(MakeTemplate(), MakeText("1,2", "1,2,1,2,Beta"), PathOf("out.xls"));
            Assert.Equal("Beta", Text(Open(PathOf("out.xls")).GetSheetAt(0), 0, 1));
        }

        [Fact]
        public void TemplateWithOtherExtensionWritesNothingButTestFileIsStillDeleted()
        {
            string template = MakeTemplate();
            string other = Path.ChangeExtension(template, ".txt");
            File.Move(template, other);
            // The flag file exists before the calls so that its deletion can be observed.
            File.WriteAllText(PathOf("flag"), "");

            writer.createExcelFile(other, MakeJobText(), PathOf("out.xls"));
            writer.createExcelFileNew(other, MakeJobText(), PathOf("out.xls"), "Report", PathOf("flag"));

            // Neither call writes a workbook from a template with a .txt extension, yet
            // createExcelFileNew still removes the flag file.
            Assert.False(File.Exists(PathOf("out.xls")));
            Assert.False(File.Exists(PathOf("flag")));
        }

        [Fact]
        public void CreateExcelFileNewWritesANewWorkbookWithTheNamedSheet()
        {
            File.WriteAllText(PathOf("flag"), "");

            // No output exists yet, so a new workbook holding only the Report sheet is expected,
            // and the flag file is deleted afterwards.
            writer.createExcelFileNew(MakeTemplate(), MakeJobText(), PathOf("out.xls"), "Report", PathOf("flag"));

            HSSFWorkbook wb = Open(PathOf("out.xls"));
            Assert.Equal("Report", wb.GetSheetName(0));
            AssertFilled(wb.GetSheetAt(0), PathOf("missing.png"));
            Assert.False(File.Exists(PathOf("flag")));

            // A job whose header holds a table length of 1 also works through createExcelFileNew.
            writer.createExcelFileNew(MakeTemplate(), MakeText("1,2", "1,2,1,2,Beta"), PathOf("new.xls"), "Report", PathOf("flag"));
            Assert.Equal("Beta", Text(Open(PathOf("new.xls")).GetSheetAt(0), 0, 1));
        }

        [Fact]
        public void CreateExcelFileNewCopiesTheFilledSheetIntoAnExistingWorkbookWithoutText()
        {
            HSSFWorkbook existing = new HSSFWorkbook();
            existing.CreateSheet("Other").CreateRow(0).CreateCell(0).SetCellValue(7);
            Save(existing, "out.xls");
            // The existing file is longer than the workbook that is written back into it.
            File.AppendAllText(PathOf("out.xls"), new string('\0', 65536));

            // No flag file is created in this test, so the call must cope with a flag path that
            // does not exist.
            writer.createExcelFileNew(MakeTemplate(), MakeJobText(), PathOf("out.xls"), "Report", PathOf("flag"));

            HSSFWorkbook wb = Open(PathOf("out.xls"));
            Assert.Equal(2, wb.NumberOfSheets);
            Assert.Equal(7, wb.GetSheet("Other").GetRow(0).GetCell(0).NumericCellValue);
            Assert.Equal("Report", wb.GetSheetName(1));
            AssertFilled(wb.GetSheet("Report"), PathOf("missing.png"));
            Assert.Equal("Footer", Text(wb.GetSheet("Report"), 5, 0));
            Assert.Equal(10 * 256, wb.GetSheet("Report").GetColumnWidth(3));
            // A length below 65536 shows that the file was truncated and rewritten; overwriting it
            // in place would leave the NUL padding behind.
            Assert.True(new FileInfo(PathOf("out.xls")).Length < 65536);
        }

        [Fact]
        public void CreateExcelFileNewRunTwiceIntoTheSameSheetReusesIt()
        {
            HSSFWorkbook existing = new HSSFWorkbook();
            existing.CreateSheet("Other").CreateRow(0).CreateCell(0).SetCellValue("kept");
            Save(existing, "out.xls");

            writer.createExcelFileNew(MakeTemplate(), MakeJobText(), PathOf("out.xls"), "Report", PathOf("flag"));
            existing = Open(PathOf("out.xls"));
            existing.CreateSheet("Later");
            Save(existing, "out.xls");
            File.WriteAllText(PathOf("flag"), "");
            // The flag is recreated so that the test can check the second run deletes it again.
            writer.createExcelFileNew(MakeTemplate(), MakeJobText(), PathOf("out.xls"), "Report", PathOf("flag"));

            HSSFWorkbook wb = Open(PathOf("out.xls"));
            // Report sat at index 1 before Later was added, and the expected order places it after
            // Later.
            Assert.Equal(new[] { "Other", "Later", "Report" }, new[] { wb.GetSheetName(0), wb.GetSheetName(1), wb.GetSheetName(2) });
            Assert.Equal("kept", Text(wb.GetSheet("Other"), 0, 0));
            AssertFilled(wb.GetSheet("Report"), PathOf("missing.png"));
            Assert.False(File.Exists(PathOf("flag")));
        }

        [Fact]
        public void CopySheetCopiesEveryRowLayoutStylesAndCommentsAndValuesOnlyWhenAsked()
        {
            // The source sheet holds one cell of each kind (numeric, string, boolean, error and
            // formula), plus a style, a comment, column layout, a merged region and varied row
            // heights.
            HSSFWorkbook fromWb = new HSSFWorkbook();
            ISheet from = fromWb.CreateSheet("From");
            IRow first = from.CreateRow(0);
            first.CreateCell(0).SetCellValue(1.5);
            first.CreateCell(1).SetCellValue("text");
            first.CreateCell(2).SetCellValue(true);
            first.CreateCell(3).SetCellErrorValue(FormulaError.DIV0.Code);
            first.CreateCell(4).SetCellFormula("A1*2");
            ICellStyle style = fromWb.CreateCellStyle();
            style.BorderLeft = BorderStyle.Dashed;
            first.GetCell(0).CellStyle = style;
            // The comment's anchor spans columns 2 to 4 and rows 0 to 3; once attached to cell B1,
            // its text must be copied as well.
            IComment comment = from.CreateDrawingPatriarch().CreateCellComment(new HSSFClientAnchor(0, 0, 0, 0, 2, 0, 4, 3));
            comment.String = new HSSFRichTextString("note");
            first.GetCell(1).CellComment = comment;
            from.SetColumnWidth(1, 5000);
            from.SetColumnHidden(2, true);
            from.AddMergedRegion(new CellRangeAddress(1, 1, 0, 2));
            // Row height is in twips, so 600 is 30 points.
            from.CreateRow(1).Height = 600;
            from.CreateRow(2).ZeroHeight = true;
            from.CreateRow(3).CreateCell(0).SetCellValue("last");
            ISheet many = fromWb.CreateSheet("Many");
            // The copy must reach the last of 4100 rows, at index 4099.
            for (int r = 0; r < 4100; r++)
                many.CreateRow(r).CreateCell(0).SetCellValue(r);
            HSSFWorkbook toWb = new HSSFWorkbook();

            writer.copySheet(toWb, (HSSFSheet)from, (HSSFSheet)toWb.CreateSheet("To"), true);
            // Passing false copies layout and styles without values.
            writer.copySheet(toWb, (HSSFSheet)from, (HSSFSheet)toWb.CreateSheet("Styles"), false);
            writer.copySheet(toWb, (HSSFSheet)many, (HSSFSheet)toWb.CreateSheet("Many"), true);

            // Saving and reopening checks what reaches the file, not only the copy held in memory.
            HSSFWorkbook copied = Open(Save(toWb, "copy.xls"));
            ISheet to = copied.GetSheet("To");
            IRow row = to.GetRow(0);
            Assert.Equal(1.5, row.GetCell(0).NumericCellValue);
            Assert.Equal(BorderStyle.Dashed, row.GetCell(0).CellStyle.BorderLeft);
            Assert.Equal("text", row.GetCell(1).StringCellValue);
            Assert.True(row.GetCell(2).BooleanCellValue);
            Assert.Equal(FormulaError.DIV0.Code, row.GetCell(3).ErrorCellValue);
            Assert.Equal("A1*2", row.GetCell(4).CellFormula);
            Assert.Equal(5000, to.GetColumnWidth(1));
            Assert.True(to.IsColumnHidden(2));
            Assert.False(to.IsColumnHidden(1));
            Assert.Equal("A2:C2", to.GetMergedRegion(0).FormatAsString());
            Assert.Equal(600, to.GetRow(1).Height);
            Assert.True(to.GetRow(2).ZeroHeight);
            Assert.Equal("last", Text(to, 3, 0));
            Assert.Equal("note", row.GetCell(1).CellComment.String.String);
            IRow styled = copied.GetSheet("Styles").GetRow(0);
            // Without values, the numeric cell reads 0 and the string cell reads empty text, while
            // the dashed border is kept.
            Assert.Equal(0, styled.GetCell(0).NumericCellValue);
            Assert.Equal(BorderStyle.Dashed, styled.GetCell(0).CellStyle.BorderLeft);
            Assert.Equal("", styled.GetCell(1).StringCellValue);
            Assert.Equal(4099, copied.GetSheet("Many").GetRow(4099).GetCell(0).NumericCellValue);
        }
    }
}
