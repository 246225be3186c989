/*
 * Fills the first sheet of a binary Excel template from a comma-separated text file and saves the
 * result, either as a new workbook or, in createExcelFileNew, as a named sheet copied into an
 * existing workbook. The text file's first line gives a table row position, a count of rows to
 * insert there and a merge width, and each later line places a text value, a picture or a merge at
 * 1-based cell coordinates. MyInsertRow opens the table rows, CalImagePos fits each picture inside
 * its anchor cell, and after all lines are applied the template row before the inserted block and
 * the row just after it are hidden. copySheet, copyRow, copyCell, copyCellStyle and mergerRegion
 * carry a filled sheet into another workbook and share the copiedStyles map, which copySheet
 * builds before any cell is copied. Pictures are not carried by that copy, so createExcelFileNew
 * records them and adds them again to the target sheet.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.POIFS;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.Util;

namespace ClassOperateExcel
{
    /// <summary>
    /// The only instance state is the Name text and the copiedStyles map, which copySheet replaces
    /// at the start of every call.
    /// </summary>
    public class ExcelTemplateWriter
    {
        public string Name
        {
            get { return name; }
            // The prefix is stored with the value, so reading Name back gives the prefixed text:
            // assigning "x" reads back as "Your Name: x".
            set { name = "Your Name: " + value; }
        }

        /// <summary>
        /// 在指定的行后面插入N行,
        /// </summary>
        /// <param name="nRow">指定行号</param>
        /// <param name="nCount">插入行数</param>
        /// <param name="row">提供样式的行</param>
        private void MyInsertRow(ISheet sheet, int nRow, int nCount, IRow row)
        {
            //将后面的行全部往后移动nCount行
            for (int i = nRow; i < nRow + nCount; i++)
            {
                // Each pass shifts everything from row i to the last row down by one, so after
                // nCount passes the rows nRow to nRow+nCount-1 form the open block and the old row
                // nRow sits at nRow+nCount; for nRow 5 and nCount 2 the old row 5 ends up at 7.
                // The true argument moves row heights with the rows, and the false one leaves the
                // heights of vacated rows unchanged.
                sheet.ShiftRows(i, sheet.LastRowNum, 1, true, false);
            }

            //将指定行的基本属性复制到插入的行中
            for (int i = nRow; i < nRow + nCount; i++)
            {
                IRow rowToPaste = null;
                ICell cellToCopy = null;
                ICell cellToPaste = null;

                rowToPaste = sheet.GetRow(i);

                // Positions where the sheet returns no row get no styles; only rows that exist
                // receive the template row's cell formats.
                if (rowToPaste != null)
                {
                    //逐行复制，逐列设置行样式
                    for (int j = row.FirstCellNum; j < row.LastCellNum; j++)
                    {
                        //拷贝样式到每个Cell
                        cellToCopy = row.GetCell(j);

                        // Columns that the style row leaves empty get no cell in the inserted row.
                        if (cellToCopy != null)
                        {
                            cellToPaste = rowToPaste.GetCell(j);

                            if (cellToPaste == null)
                            {
                                // A missing target cell is created, so every styled column of the
                                // template row has a cell in each inserted row.
                                cellToPaste = rowToPaste.CreateCell(j);
                            }

                            // Only the style and the cell type are carried over, not values, so
                            // the inserted rows start blank but formatted like the style row.
                            // Styles belong to the workbook, so the style row's style can be
                            // assigned directly without making a new one.
                            cellToPaste.CellStyle = cellToCopy.CellStyle;

                            cellToPaste.SetCellType(cellToCopy.CellType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works out where a picture sits inside its top-left cell in HSSF anchor offset units,
        /// where a cell spans 0 to 1023 across and 0 to 255 down, keeping the picture's aspect
        /// ratio and centring it along the axis it does not fill. nRow1 and nCol1 are 1-based. The
        /// result comes back through the ref parameters as an offset (left, top) and a size (w, h),
        /// which callers add together to get the bottom-right offsets.
        /// </summary>
        void CalImagePos(HSSFWorkbook workbook, ISheet sheet, int nRow1, int nCol1, string sCellValue, ref int left, ref int top, ref int w, ref int h)
        {
            // maxW and maxH are the full width and height of one cell in anchor offset units; the
            // computed size is capped at them.
            int maxW = 1023;
            int maxH = 255;

            left = 0;
            top = 0;
            w = maxW;
            h = maxH;

            // w1 and h1 are the cell's width and height in comparable units. When the row, the
            // cell or its font is missing they keep 1023 and 255, so the cell is taken to have the
            // same shape as the anchor grid.
            int w1 = maxW;
            int h1 = maxH;


            {
                // The 1-based row and column are turned into 0-based indexes here.
                IRow r = sheet.GetRow(nRow1 - 1);

                if (r != null)
                {

                    //获取每行的行高
                    h1 = (int)r.HeightInPoints;
                    //获取某个单元格
                    ICell c = r.GetCell(nCol1 - 1);

                    if (c != null)
                    {
                        IFont tFont = c.CellStyle.GetFont(workbook);
                        if (tFont != null)
                        {
                            // GetColumnWidth is in 1/256 of a character, the integer division
                            // drops the fraction, and the result is scaled by the font size and
                            // divided by 1.855. For a width of 2560 and an 11-point font: 2560/256
                            // = 10, 10*11 = 110, 110/1.855 ≈ 59.3, which truncates to 59.
                            w1 = (int)(sheet.GetColumnWidth(nCol1 - 1) / 256 * tFont.FontHeightInPoints / 1.855);
                        }
                    }
                }
            }

            {
                // 读取图片尺寸
                using (System.IO.FileStream isImage = new System.IO.FileStream(sCellValue, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Only the pixel width and height are needed, so the image is disposed right
                    // away and the stream closes at the end of the using block. A file that is not
                    // a readable image makes FromStream throw, and the exception leaves the
                    // method.
                    System.Drawing.Image im = Image.FromStream(isImage, true);

                    int im_w = im.Width;
                    int im_h = im.Height;
                    im.Dispose();

                    // fw1 and fw are height-over-width ratios of the cell and of the picture;
                    // comparing them picks the axis the picture fills.
                    double fw1 = (1.0 * h1) / w1;
                    double fw = (1.0 * im_h) / im_w;

                    // The cell is proportionally as tall as the picture or taller, so the picture
                    // takes the full width and is centred vertically.
                    if (fw1 >= fw)
                    {
                        w = maxW;


                        // The height is the picture's height at full cell width as a share of the
                        // cell height, w1*fw/h1 of maxH, capped at maxH.
                        h = (int)((1.0 * w1) * fw / h1 * maxH);

                        if (h > maxH)
                            h = maxH;

                        left = 0;

                        // Integer division centres the picture; an odd leftover unit goes below
                        // it.
                        top = (maxH - h) / 2;
                    }

                    else
                    {
                        // The picture is proportionally taller than the cell, so it takes the full
                        // height and is centred horizontally. For h1 20, w1 59 (fw1 ≈ 0.339) and a
                        // 200×100 picture (fw 0.5): w = 20/0.5/59*1023 ≈ 693, left = (1023-693)/2
                        // = 165, top 0.
                        h = maxH;

                        w = (int)((1.0 * h1) / fw / w1 * maxW);

                        if (w > maxW)
                            w = maxW;

                        left = (maxW - w) / 2;

                        top = 0;
                    }
                }
            }
        }

        //第一个参数是读取模板的文件，第二个是要输出的文件，第三个参数的字符串
        public void createExcelFile(string sXlt, string sTxt, string sXls)
        {
            //检查读入的是不是模板文件，模板文件只能是xls文件或者xlsx文件

            string sExt = System.IO.Path.GetExtension(sXlt);

            //先把单元格的内容进行判断，只有以下几个格式是excel能够存储的

            if (sExt.Equals(".xls") || sExt.Equals(".xlsx") || sExt.Equals(".xlt"))
            {
                //读入 sXLt模板文件
                using (FileStream files1 = new System.IO.FileStream(sXlt, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    //打开模板文件
                    HSSFWorkbook t = new HSSFWorkbook(files1);

                    //判断模板是否为空
                    if (t == null)
                        return;

                    //sheet表中的内容
                    //打开要写入的Excel表
                    ISheet sheet = t.GetSheetAt(0);

                    //将txt文件的内容读入到file中

                    FileStream file = new System.IO.FileStream(sTxt, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                    // 声明字节流读取器，读取FileStream数据
                    System.IO.StreamReader sr = new System.IO.StreamReader(file, System.Text.Encoding.Default);

                    int seq = 0;
                    int tableLen = 0;
                    int tableInsertRow = 0;
                    int nMergeCol = 0;

                    //将txt文件的内容写入excel中

                    //读入txt文件
                    while (sr.Peek() != -1)
                    {
                        //循环读到底
                        string str = sr.ReadLine();
                        //读入每一行的内容

                        string[] items = str.Split(',');
                        //根据"，"分割文本内容

                        if (0 == seq)
                        {
                            // Header fields by position: table length, rows to insert, merge
                            // column count. Fields past the third are ignored, and a field that is
                            // not an integer makes Convert.ToInt32 throw FormatException, which
                            // ends the method before anything is written.
                            int nIndex = 0;

                            //读取每行的内容
                            foreach (var item in items)
                            {
                                if (0 == nIndex)
                                {
                                    tableLen = Convert.ToInt32(item);
                                }
                                //读取插入的行数
                                else if (1 == nIndex)
                                {
                                    tableInsertRow = Convert.ToInt32(item);
                                }

                                //读取合并的列数

                                else if (2 == nIndex)
                                {
                                    nMergeCol = Convert.ToInt32(item);
                                }
                                nIndex++;
                            }

                            // A table length of at least 2 is needed so that tableLen-2 names a
                            // real 0-based row. That row gives the style and the new rows open at
                            // tableLen-1: for tableLen 5 and 3 inserted rows, index 3 is the style
                            // row and indices 4 to 6 are new.
                            if (tableLen > 1 && tableInsertRow > 0)
                            {
                                IRow rowToCopy2 = sheet.GetRow(tableLen - 2);
                                MyInsertRow(sheet, tableLen - 1, tableInsertRow, rowToCopy2);
                            }
                        }
                        else
                        {
                            // Data lines are topRow,topCol,bottomRow,bottomCol,text with 1-based
                            // numbers. The split is on every comma, so only what comes before the
                            // fifth comma lands in the text and any later fields are dropped.
                            int nTrow = 0;
                            int nTcol = 0;
                            int nBrow = 0;
                            int nBcol = 0;

                            int nPos = 0;
                            string sText = "";

                            foreach (var item in items)
                            {
                                if (0 == nPos)
                                {
                                    nTrow = Convert.ToInt32(item);
                                }

                                else if (1 == nPos)
                                {
                                    nTcol = Convert.ToInt32(item);
                                }

                                else if (2 == nPos)
                                {
                                    nBrow = Convert.ToInt32(item);
                                }

                                else if (3 == nPos)
                                {
                                    nBcol = Convert.ToInt32(item);
                                }

                                else if (4 == nPos)
                                {
                                    sText = item;
                                }

                                nPos++;
                            }

                            // The text's extension decides whether it is taken as a picture path,
                            // and lowercasing makes that match case-insensitive. Text with no
                            // extension matches none of the picture types and goes on to the
                            // [Merge] or plain text branch.
                            String sExtName = System.IO.Path.GetExtension(sText);

                            sExtName = sExtName.ToLower();

                            //分图片的内容和文本的内容两种情况做考虑，excel中图片的内容存储

                            if (sExtName.CompareTo(".jpg") == 0 || sExtName.CompareTo(".bmp") == 0 || sExtName.CompareTo(".png") == 0
                                || sExtName.CompareTo(".gif") == 0 || sExtName.CompareTo(".ico") == 0 || sExtName.CompareTo(".pcx") == 0
                                || sExtName.CompareTo(".jpeg") == 0)
                            {
                                //确定sText这个文件存在
                                if (File.Exists(sText))
                                {
                                    //打开对应的图片文件，读入缓存

                                    byte[] bytes = System.IO.File.ReadAllBytes(sText);
                                    // A .png picture is registered as PNG, every other one as JPEG.
                                    int pictureIdx = t.AddPicture(bytes, sExtName.CompareTo(".png") == 0 ? PictureType.PNG : PictureType.JPEG);

                                    // The first sheet is fetched again from the workbook before
                                    // drawing; it is the same sheet the rest of the method writes
                                    // to.
                                    sheet = t.GetSheetAt(0);

                                    IDrawing patriarch = sheet.CreateDrawingPatriarch();

                                    //HSSFClientAnchor(dx1, dy1, dx2, dy2, col1, row1, col2, row2); dx1 起始单元格的x偏移量, 如（0,0）等; dy1 起始单元格的y偏移量,
                                    //如（0,0）等.col1 左上角的列; row1 左上角的行; col2 右下角的列; row2 右下角的行.

                                    int nLeft1 = 0;
                                    int nTop1 = 0;
                                    int nWidth1 = 0;
                                    int nHeight1 = 0;

                                    // CalImagePos takes the 1-based cell numbers and opens the
                                    // picture file again to read its pixel size.
                                    CalImagePos(t, sheet, nTrow, nTcol, sText, ref nLeft1, ref nTop1, ref nWidth1, ref nHeight1);
                                    // dx2 and dy2 are offsets inside the bottom-right cell, so the
                                    // fit from CalImagePos, which measures only the top-left cell,
                                    // holds exactly when both corners name the same cell.
                                    HSSFClientAnchor anchor = new HSSFClientAnchor(nLeft1, nTop1, nLeft1 + nWidth1, nTop1 + nHeight1, nTcol - 1, nTrow - 1, nBcol - 1, nBrow - 1);  //前四个参数是坐标点,后四个参数是编辑和显示后的单元格位置
                                    anchor.AnchorType = AnchorType.MoveDontResize; //随单元格移动但不调整大小
                                    patriarch.CreatePicture(anchor, pictureIdx);
                                }

                                else
                                {
                                    //图片文件不存在时按文本写入

                                    IRow r = sheet.GetRow(nTrow - 1);

                                    // Rows and cells that the template lacks are created, so the
                                    // value always has a place, and cells that already exist keep
                                    // their style.
                                    if (r == null)
                                        r = sheet.CreateRow(nTrow - 1);

                                    ICell c = r.GetCell(nTcol - 1);

                                    if (c == null)
                                        c = r.CreateCell(nTcol - 1);

                                    c.SetCellValue(sText);
                                }
                            }
                            else if (sText.CompareTo("[Merge]") == 0 && nMergeCol != 0)
                            {
                                // [Merge] uses only the top row: it merges that row from column B
                                // (index 1) through 1-based column nMergeCol, whatever the column
                                // fields say, so nMergeCol 4 merges B to D. When nMergeCol is 0
                                // the marker goes to the plain text branch and is written as text.
                                IRow r = sheet.GetRow(nTrow - 1);

                                if (r == null)
                                    r = sheet.CreateRow(nTrow - 1);

                                CellRangeAddress tRang = new CellRangeAddress(nTrow - 1, nTrow - 1, 1, nMergeCol - 1);

                                sheet.AddMergedRegion(tRang);
                            }

                            else
                            {
                                //普通文本写入单元格

                                IRow r = sheet.GetRow(nTrow - 1);

                                if (r == null)
                                    r = sheet.CreateRow(nTrow - 1);

                                ICell c = r.GetCell(nTcol - 1);

                                if (c == null)
                                    c = r.CreateCell(nTcol - 1);

                                // SetCellValue with a string stores a string cell even when the
                                // text looks like a number; the bottom-right coordinates go unused
                                // in this branch.
                                c.SetCellValue(sText);
                            }

                        }

                        seq++;
                    }

                    //读到最后关闭file与r

                    sr.Close();
                    {

                        // A table length below 2 names no template row, and nothing is hidden.
                        if (tableLen > 1)
                        {
                            //把模板行隐藏

                            IRow columnRow1 = sheet.GetRow(tableLen - 2);

                            // The style row at index tableLen-2 is hidden by giving it zero
                            // height, and it is created first if the template has no row there.
                            if (columnRow1 == null)
                                columnRow1 = sheet.CreateRow(tableLen - 2);

                            columnRow1.ZeroHeight = true;

                            //把模板行隐藏

                            IRow columnRow2 = sheet.GetRow(tableLen + tableInsertRow - 1);

                            // tableLen+tableInsertRow-1 is where the row that followed the style
                            // row lands after the insertion, index 7 for tableLen 5 and 3 inserted
                            // rows. With no insertion it is simply index tableLen-1.
                            if (columnRow2 == null)
                                columnRow2 = sheet.CreateRow(tableLen + tableInsertRow - 1);

                            columnRow2.ZeroHeight = true;
                        }

                        {

                            //这边打开excel file,把之前的表格的内容写入，并且把所有的东西存储到当前文件夹中

                            FileStream files = System.IO.File.Create(sXls);
                            // File.Create replaces any existing output file, and the workbook is
                            // written only after every text line has been applied.
                            t.Write(files);

                            //关闭文件
                            files.Close();
                        }
                    }
                }
            }
        }

        //将原始表格的每一行的样式复制到目标表格中
        void copyCellStyle(HSSFCellStyle fromStyle, HSSFCellStyle toStyle)
        {

            // Copies alignment, borders and their colours, fill, number format, the hidden and
            // locked flags, indent, rotation and wrapping from one style to the other, property by
            // property.
            toStyle.Alignment = fromStyle.Alignment;
            //边框和边框颜色
            toStyle.BorderBottom = fromStyle.BorderBottom;
            toStyle.BorderLeft = fromStyle.BorderLeft;
            toStyle.BorderRight = fromStyle.BorderRight;
            toStyle.BorderTop = fromStyle.BorderTop;
            toStyle.TopBorderColor = fromStyle.TopBorderColor;
            toStyle.BottomBorderColor = fromStyle.BottomBorderColor;
            toStyle.RightBorderColor = fromStyle.RightBorderColor;
            toStyle.LeftBorderColor = fromStyle.LeftBorderColor;

            //背景和前景
            toStyle.FillBackgroundColor = fromStyle.FillBackgroundColor;
            toStyle.FillForegroundColor = fromStyle.FillForegroundColor;

            toStyle.DataFormat = fromStyle.DataFormat;
            toStyle.FillPattern = fromStyle.FillPattern;
            toStyle.IsHidden = fromStyle.IsHidden;
            toStyle.Indention = fromStyle.Indention;//首行缩进
            toStyle.IsLocked = fromStyle.IsLocked;

            toStyle.Rotation = fromStyle.Rotation;//旋转
            toStyle.VerticalAlignment = fromStyle.VerticalAlignment;
            toStyle.WrapText = fromStyle.WrapText;

        }

        //复制原始表中的一行到目标表中
        void copyRow(HSSFWorkbook wb, HSSFRow fromRow, HSSFRow toRow, bool copyValueFlag)
        {

            // The row's hidden flag and height are copied first, then every cell that exists, each
            // at its own column index.
            toRow.IsHidden = fromRow.IsHidden; //复制行的隐藏属性

            toRow.Height = fromRow.Height; //复制行高

            //读取每一个新的行中的每一个单元格的内容
            for (int i = fromRow.FirstCellNum; i < fromRow.LastCellNum; i++)
            {
                // FirstCellNum up to LastCellNum-1 covers the used columns, and an empty row
                // reports -1 for both, so the loop does not run. Gaps inside the range return null
                // and are skipped.
                HSSFCell cellFrom = (HSSFCell)fromRow.GetCell(i);
                if (cellFrom == null)
                    continue;
                // The target cell is created anew at the source cell's column index, and copyCell
                // fills it.
                HSSFCell cellTo = toRow.CreateCell(cellFrom.ColumnIndex) as HSSFCell;
                copyCell(wb, cellFrom, cellTo, copyValueFlag);
            }
        }

        //将一张表格的合并区域复制到目标表格中
        void mergerRegion(HSSFSheet fromSheet, HSSFSheet toSheet)
        {
            // Every merged region of the source is added to the target with the same coordinates,
            // before any rows are copied.
            int sheetMergerCount = fromSheet.NumMergedRegions;

            //逐个复制合并区域
            for (int i = 0; i < sheetMergerCount; i++)
            {
                CellRangeAddress cra = fromSheet.GetMergedRegion(i);
                toSheet.AddMergedRegion(cra);
            }

        }

        /// <summary>
        /// 复制原始表格中的单元格内容到目标表格
        /// </summary>
        void copyCell(HSSFWorkbook wb, HSSFCell srcCell, HSSFCell distCell, bool copyValueFlag)

        //先进行单元格样式的复制
        {
            // One style is created in the target workbook for each source style, and cells that
            // share a style in the source share its copy.
            HSSFCellStyle newstyle;
            // copiedStyles must already exist: copySheet creates it, and copyCell is reached only
            // through copySheet and copyRow. Styles are keyed by their index in the source
            // workbook, so when two source cells use style 3 only the first creates a style in wb.
            if (!copiedStyles.TryGetValue(srcCell.CellStyle.Index, out newstyle))
            {
                newstyle = wb.CreateCellStyle() as HSSFCellStyle;
                copyCellStyle(srcCell.CellStyle as HSSFCellStyle, newstyle);
                copiedStyles.Add(srcCell.CellStyle.Index, newstyle);
            }

            //样式
            distCell.CellStyle = newstyle;
            //复制原有的comment
            if (srcCell.CellComment != null)
            {
                // The comment is made again in the target sheet's drawing, at the source anchor.
                HSSFClientAnchor from = (HSSFClientAnchor)srcCell.CellComment.ClientAnchor;
                // The new anchor is built from the same eight coordinates, and only the comment's
                // plain text is copied, not its formatting runs.
                IComment comment = distCell.Sheet.CreateDrawingPatriarch().CreateCellComment(
                    new HSSFClientAnchor(from.Dx1, from.Dy1, from.Dx2, from.Dy2, from.Col1, from.Row1, from.Col2, from.Row2));
                comment.String = new HSSFRichTextString(srcCell.CellComment.String.String);
                distCell.CellComment = comment;
            }

            //复制单元格的内容

            CellType srcCellType = srcCell.CellType;

            // The type is set even when copyValueFlag is false, so a copy without values keeps the
            // source's cell types with default contents.
            distCell.SetCellType(srcCellType); //设置单元格的类型

            // Each branch copies the value in the form its type uses. Blank needs nothing once the
            // type is set, and a formula is copied as its formula text.
            if (copyValueFlag)
            {
                if (srcCellType == CellType.Numeric)
                {
                    distCell.SetCellValue(srcCell.NumericCellValue);
                    return;
                }
                if (srcCellType == CellType.String)
                {
                    distCell.SetCellValue(srcCell.RichStringCellValue);
                    return;
                }
                if (srcCellType == CellType.Blank)
                {
                    return;
                }
                if (srcCellType == CellType.Boolean)
                {
                    distCell.SetCellValue(srcCell.BooleanCellValue);
                    return;
                }
                if (srcCellType == CellType.Error)
                {
                    distCell.SetCellErrorValue(srcCell.ErrorCellValue);
                    return;
                }
                if (srcCellType == CellType.Formula)
                {
                    distCell.SetCellFormula(srcCell.CellFormula);
                    return;
                }
            }

        }

        //复制整张表格
        public void copySheet(HSSFWorkbook toWb, HSSFSheet fromSheet, HSSFSheet toSheet, bool copyValueFlag)
        {
            // A fresh map on each call means styles are never shared between two copySheet calls,
            // even into the same workbook.
            copiedStyles = new Dictionary<short, HSSFCellStyle>();

            //复制合并区域
            mergerRegion(fromSheet, toSheet);

            //首先设定好了每一个栏的宽度进行复用
            // Every column up to the last cell of the widest row is copied.
            int nColCount = 0;
            // Enumerating the sheet visits only rows that exist. LastCellNum is one past the last
            // used column, so a widest row with cells in A to D gives nColCount 4.
            foreach (IRow row in fromSheet)
                nColCount = Math.Max(nColCount, row.LastCellNum);

            // Hidden state and width are copied for each column from index 0 to nColCount-1.
            for (int i = 0; i < nColCount; i++)
            {
                //先复制栏
                bool isColHidden = fromSheet.IsColumnHidden(i);
                toSheet.SetColumnHidden(i, isColHidden);

                //栏宽
                int columnWidth = fromSheet.GetColumnWidth(i);
                toSheet.SetColumnWidth(i, columnWidth);
            }

            //逐行复制内容和格式
            for (int i = 0; i <= fromSheet.LastRowNum; i++)
            {
                //复制旧行到新行上
                HSSFRow fromRow = (HSSFRow)fromSheet.GetRow(i);
                // Missing source rows are skipped, so the target row at that index is left as it
                // was.
                if (fromRow == null)
                    continue;
                // The target row takes the same index as the source row, so the copied sheet keeps
                // the source layout row for row.
                HSSFRow toRow = (HSSFRow)toSheet.CreateRow(fromRow.RowNum);
                copyRow(toWb, fromRow, toRow, copyValueFlag);
            }
        }

        //填充模板后，若输出文件已存在则将结果复制为其中的指定sheet，否则新建文件
        public void createExcelFileNew(string sXlt, string sTxt, string sXls, string sSheet, string sTestFile)
        {
            //检查读入的是不是模板文件，模板文件只能是xls文件或者xlsx文件

            string sExt = System.IO.Path.GetExtension(sXlt);

            //先把单元格的内容进行判断，只有以下几个格式是excel能够存储的

            if (sExt.Equals(".xls") || sExt.Equals(".xlsx") || sExt.Equals(".xlt"))
            {

                // Each placed picture is recorded with its 0-based corners, one entry per list at
                // the same index, because copySheet copies cells but not drawings and the pictures
                // must be placed again in the target workbook.
                List<string> imagePath = new List<string>();
                List<int> imageTopRow = new List<int>();
                List<int> imageTopCol = new List<int>();
                List<int> imageBottomRow = new List<int>();
                List<int> imageBottomCol = new List<int>();

                //读入 sXLt模板文件
                using (FileStream files1 = new System.IO.FileStream(sXlt, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    //打开模板文件
                    HSSFWorkbook t = new HSSFWorkbook(files1);
                    //sheet表中的内容
                    //打开要写入的Excel表
                    ISheet sheet = t.GetSheetAt(0);

                    //将txt文件的内容读入到file中

                    FileStream file = new System.IO.FileStream(sTxt, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                    // 声明字节流读取器，读取FileStream数据
                    System.IO.StreamReader sr = new System.IO.StreamReader(file, System.Text.Encoding.Default);

                    // Header and data lines have the same format and meaning as in
                    // createExcelFile.
                    int seq = 0;
                    int tableLen = 0;
                    int tableInsertRow = 0;
                    int nMergeCol = 0;

                    //将txt文件的内容写入excel中

                    //读入txt文件
                    while (sr.Peek() != -1)
                    {
                        //循环读到底
                        string str = sr.ReadLine();
                        //读入每一行的内容

                        string[] items = str.Split(',');
                        //根据"，"分割文本内容

                        if (0 == seq)
                        {
                            int nIndex = 0;

                            //读取每行的内容
                            foreach (var item in items)
                            {
                                if (0 == nIndex)
                                {
                                    tableLen = Convert.ToInt32(item);
                                }
                                //读取插入的行数
                                else if (1 == nIndex)
                                {
                                    tableInsertRow = Convert.ToInt32(item);
                                }

                                //读取合并的列数

                                else if (2 == nIndex)
                                {
                                    nMergeCol = Convert.ToInt32(item);
                                }
                                nIndex++;
                            }

                            // As in createExcelFile, the new rows open at index tableLen-1 and
                            // take their styles from index tableLen-2.
                            if (tableLen > 1 && tableInsertRow > 0)
                            {
                                IRow rowToCopy2 = sheet.GetRow(tableLen - 2);
                                MyInsertRow(sheet, tableLen - 1, tableInsertRow, rowToCopy2);
                            }
                        }
                        else
                        {
                            int nTrow = 0;
                            int nTcol = 0;
                            int nBrow = 0;
                            int nBcol = 0;

                            int nPos = 0;
                            string sText = "";

                            foreach (var item in items)
                            {
                                if (0 == nPos)
                                {
                                    nTrow = Convert.ToInt32(item);
                                }

                                else if (1 == nPos)
                                {
                                    nTcol = Convert.ToInt32(item);
                                }

                                else if (2 == nPos)
                                {
                                    nBrow = Convert.ToInt32(item);
                                }

                                else if (3 == nPos)
                                {
                                    nBcol = Convert.ToInt32(item);
                                }

                                else if (4 == nPos)
                                {
                                    sText = item;
                                }

                                nPos++;
                            }

                            String sExtName = System.IO.Path.GetExtension(sText);

                            sExtName = sExtName.ToLower();

                            //分图片的内容和文本的内容两种情况做考虑，excel中图片的内容存储

                            if (sExtName.CompareTo(".jpg") == 0 || sExtName.CompareTo(".bmp") == 0 || sExtName.CompareTo(".png") == 0
                                || sExtName.CompareTo(".gif") == 0 || sExtName.CompareTo(".ico") == 0 || sExtName.CompareTo(".pcx") == 0
                                || sExtName.CompareTo(".jpeg") == 0)
                            {
                                //确定sText这个文件存在
                                if (File.Exists(sText))
                                {
                                    //打开对应的图片文件，读入缓存

                                    byte[] bytes = System.IO.File.ReadAllBytes(sText);
                                    int pictureIdx = t.AddPicture(bytes, sExtName.CompareTo(".png") == 0 ? PictureType.PNG : PictureType.JPEG);

                                    sheet = t.GetSheetAt(0);

                                    IDrawing patriarch = sheet.CreateDrawingPatriarch();

                                    //HSSFClientAnchor(dx1, dy1, dx2, dy2, col1, row1, col2, row2); dx1 起始单元格的x偏移量, 如（0,0）等; dy1 起始单元格的y偏移量,
                                    //如（0,0）等.col1 左上角的列; row1 左上角的行; col2 右下角的列; row2 右下角的行.

                                    int nLeft1 = 0;
                                    int nTop1 = 0;
                                    int nWidth1 = 0;
                                    int nHeight1 = 0;

                                    CalImagePos(t, sheet, nTrow, nTcol, sText, ref nLeft1, ref nTop1, ref nWidth1, ref nHeight1);
                                    HSSFClientAnchor anchor = new HSSFClientAnchor(nLeft1, nTop1, nLeft1 + nWidth1, nTop1 + nHeight1, nTcol - 1, nTrow - 1, nBcol - 1, nBrow - 1);  //前四个参数是坐标点,后四个参数是编辑和显示后的单元格位置
                                    anchor.AnchorType = AnchorType.MoveDontResize; //随单元格移动但不调整大小
                                    patriarch.CreatePicture(anchor, pictureIdx);

                                    // Only pictures whose file was found are recorded, so the loop
                                    // that adds them again reads only files that existed here.
                                    imagePath.Add(sText);
                                    imageTopCol.Add(nTcol - 1);
                                    imageTopRow.Add(nTrow - 1);
                                    imageBottomCol.Add(nBcol - 1);
                                    imageBottomRow.Add(nBrow - 1);

                                }

                                else
                                {
                                    //图片文件不存在时按文本写入

                                    IRow r = sheet.GetRow(nTrow - 1);

                                    if (r == null)
                                        r = sheet.CreateRow(nTrow - 1);

                                    ICell c = r.GetCell(nTcol - 1);

                                    if (c == null)
                                        c = r.CreateCell(nTcol - 1);

                                    c.SetCellValue(sText);
                                }
                            }
                            else if (sText.CompareTo("[Merge]") == 0 && nMergeCol != 0)
                            {
                                IRow r = sheet.GetRow(nTrow - 1);

                                if (r == null)
                                    r = sheet.CreateRow(nTrow - 1);

                                CellRangeAddress tRang = new CellRangeAddress(nTrow - 1, nTrow - 1, 1, nMergeCol - 1);

                                sheet.AddMergedRegion(tRang);
                            }

                            else
                            {
                                //普通文本写入单元格

                                IRow r = sheet.GetRow(nTrow - 1);

                                if (r == null)
                                    r = sheet.CreateRow(nTrow - 1);

                                ICell c = r.GetCell(nTcol - 1);

                                if (c == null)
                                    c = r.CreateCell(nTcol - 1);

                                c.SetCellValue(sText);
                            }

                        }

                        seq++;
                    }


                    //读到最后关闭file与r

                    sr.Close();
                    // sr.Close already closes the stream it wraps, so this call has no further
                    // effect.
                    file.Close();

                    {

                        // A table length below 2 names no template row, and nothing is hidden.
                        if (tableLen > 1)
                        {
                            //把模板行隐藏

                            IRow columnRow1 = sheet.GetRow(tableLen - 2);

                            if (columnRow1 == null)
                                columnRow1 = sheet.CreateRow(tableLen - 2);

                            columnRow1.ZeroHeight = true;

                            //把模板行隐藏

                            IRow columnRow2 = sheet.GetRow(tableLen + tableInsertRow - 1);

                            if (columnRow2 == null)
                                columnRow2 = sheet.CreateRow(tableLen + tableInsertRow - 1);

                            columnRow2.ZeroHeight = true;
                        }

                        {

                            // An existing output file receives the filled sheet under the name
                            // sSheet; otherwise the filled template itself is saved as a new file.
                            if (File.Exists(sXls))
                            {
                                //所对应的文件进行存在检测是否存在，之后把图片内容一并复制进去
                                using (FileStream files = new System.IO.FileStream(sXls, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite))
                                {
                                    //这边打开excel file,把之前的表格的内容写入，并且把所有的东西存储到当前文件夹中

                                    HSSFWorkbook toWb = new HSSFWorkbook(files);

                                    // GetSheet looks the sheet up by name, and a missing one is
                                    // created empty. An existing sheet is not cleared, so its rows
                                    // at indexes the filled sheet lacks are left as they were.
                                    HSSFSheet toSheet = (HSSFSheet)toWb.GetSheet(sSheet);


                                    if (toSheet == null)
                                    {
                                        toSheet = (HSSFSheet)toWb.CreateSheet(sSheet);
                                    }

                                    // The count is taken once the sheet named sSheet exists, and
                                    // is used below to move that sheet to the last position.
                                    int nTotalCount = toWb.NumberOfSheets;

                                    // Copies merged regions, column widths and hidden flags, rows,
                                    // styles, comments and values; copiedStyles is rebuilt inside,
                                    // so this call makes its styles in toWb afresh.
                                    copySheet(toWb, (HSSFSheet)sheet, toSheet, true);

                                    //有图片就将对应的图片放入excel file中

                                    for (int i = 0; i < imagePath.Count; i++)
                                    {
                                        String cPath = imagePath[i];
                                        // Each picture file is read from disk again and added to
                                        // toWb, because t's picture data is not carried over by
                                        // copySheet.
                                        byte[] bytes = System.IO.File.ReadAllBytes(cPath);
                                        int pictureIdx = toWb.AddPicture(bytes, System.IO.Path.GetExtension(cPath).ToLower().CompareTo(".png") == 0 ? PictureType.PNG : PictureType.JPEG);

                                        // Adding 1 returns to the 1-based numbers CalImagePos
                                        // takes.
                                        int topCol = imageTopCol[i] + 1;
                                        int topRow = imageTopRow[i] + 1;
                                        int bottomCol = imageBottomCol[i] + 1;
                                        int bottomRow = imageBottomRow[i] + 1;


                                        //找到excel file相对应的sheet文件

                                        toSheet = (HSSFSheet)toWb.GetSheet(sSheet);

                                        if (toSheet != null)
                                        {
                                            IDrawing toPatriarch = toSheet.CreateDrawingPatriarch();

                                            int nLeft1 = 0;
                                            int nTop1 = 0;
                                            int nWidth1 = 0;
                                            int nHeight1 = 0;

                                            // The placement is computed again against toSheet,
                                            // whose column widths and row heights copySheet took
                                            // from the filled sheet.
                                            CalImagePos(toWb, toSheet, topRow, topCol, cPath, ref nLeft1, ref nTop1, ref nWidth1, ref nHeight1);
                                            HSSFClientAnchor toAnchor = new HSSFClientAnchor(nLeft1, nTop1, nLeft1 + nWidth1, nTop1 + nHeight1, topCol - 1, topRow - 1, bottomCol - 1, bottomRow - 1);  //前四个参数是坐标点,后四个参数是编辑和显示后的单元格位置
                                            toAnchor.AnchorType = AnchorType.MoveDontResize; //随单元格移动但不调整大小
                                            toPatriarch.CreatePicture(toAnchor, pictureIdx);
                                        }
                                    }

                                    // Moves the sheet named sSheet to the last position, where a
                                    // newly created sheet stands too.
                                    toWb.SetSheetOrder(sSheet, nTotalCount - 1);


                                    //关闭文件

                                    using (FileStream files2 = new System.IO.FileStream(sXls, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                                    {

                                        // The file is emptied and written from the start.
                                        toWb.Write(files2);

                                    }

                                }
                            }

                            else
                            {

                                //把现有的sheet名字改成想要的创建出来，否则创建的名字都是一样的就无法分辨是哪种类型的report

                                t.SetSheetName(0, sSheet);

                                //这边打开excel file,把之前的表格的内容写入，并且把所有的东西存储到当前文件夹中

                                FileStream files = System.IO.File.Create(sXls);
                                // SetSheetName above gives the first sheet the requested name
                                // before the filled template is written as the new output file.
                                t.Write(files);

                                //关闭文件
                                files.Close();

                            }
                        }
                    }
                }
            }

            // Runs on every call that gets this far, including one whose template extension failed
            // the check; an exception thrown earlier skips it.
            if (File.Exists(sTestFile))
                File.Delete(sTestFile);

        }

        /// <summary>
        /// Backing field for Name; it holds the value with the setter's prefix already added.
        /// </summary>
        private string name;

        // The styles copySheet has made in the target workbook, by source style index.
        private Dictionary<short, HSSFCellStyle> copiedStyles;
    }
}
