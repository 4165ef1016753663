/*
 * Builds styled single-sheet xlsx workbooks from a header/body XML tree, stores and copies
 * document records through DocumentsDatabase, fills Word templates by replacing [[KEY]]
 * placeholders, and converts files to PDF through the easyPDF COM printer. The xlsx path runs
 * GenerateXlsxFromXmlV3, then the stylesheet builder, then a per-cell insert that finds or appends
 * rows, cells and shared strings, with IncrementColRefV3 walking the column letters. The methods
 * in the Beta region follow the same pipeline with fixed fonts, a fixed sheet name and no column
 * or row sizing. Template filling runs Create, then FillTemplatedDocument, then ReplaceInDocument,
 * ReplaceInXmlPart and ReplaceInParagraph over the main part, the notes, the headers and the
 * footers. The PDF converters share the _printerJob and _extPrinterJob fields: each call first
 * recreates one of them in CreateConverterInstance, and CheckPdfConversionError reads that same
 * field to build its error message.
 */
using BCL.easyPDF6.Interop.EasyPDFLoader;
using BCL.easyPDF6.Interop.EasyPDFPrinter;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Lannera.Afx.Services.Documents.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Lannera.Afx.Services.Documents
{
    /// <summary>
    /// Instance state is the database wrapper plus the two print jobs most recently created by
    /// CreateConverterInstance; the Word template helpers are static and use none of it.
    /// </summary>
    public class DocumentUtilities
    {
        /// <summary>
        /// Single database wrapper used for every sys-setting lookup (sheet name, sizes, colours,
        /// fonts) and for every document storage call in this class.
        /// </summary>
        private readonly DocumentsDatabase _database = new DocumentsDatabase();
        /// <summary>
        /// Set by CreateConverterInstance when the standard job is chosen, then read by the
        /// conversion call and by CheckPdfConversionError.
        /// </summary>
        private PrintJob _printerJob;
        /// <summary>
        /// Set by CreateConverterInstance when the extended job is chosen, then read by the
        /// conversion call and by CheckPdfConversionError.
        /// </summary>
        private IEExtendedPrintJob _extPrinterJob;
        
        /// <summary>
        /// WordprocessingML main namespace, bound to the w prefix in every XPath query below.
        /// </summary>
        private const string WordNamespace = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        /// <summary>
        /// Package-relative URI of the main document part, used by FillTemplatedDocument to write
        /// the edited XML back through System.IO.Packaging.
        /// </summary>
        private static readonly Uri DocumentPartUri = new Uri("/word/document.xml", UriKind.Relative);
        /// <summary>
        /// Union of revision-marking elements plus w:trackRevisions; a match in any checked part
        /// makes HasTrackedRevisions return true, and template filling then stops.
        /// </summary>
        private const string XPathExpression = "descendant::w:cellDel|descendant::w:cellIns|descendant::w:cellMerge|" +
                "descendant::w:customXmlDelRangeEnd|descendant::w:customXmlDelRangeStart|" +
                "descendant::w:customXmlInsRangeEnd|descendant::w:customXmlInsRangeStart|" +
                "descendant::w:del|descendant::w:delInstrText|descendant::w:delText|descendant::w:moveFrom|" +
                "descendant::w:moveFromRangeEnd|descendant::w:moveFromRangeStart|descendant::w:moveTo|" +
                "descendant::w:moveToRangeEnd|descendant::w:moveToRangeStart|descendant::w:moveTo|" +
                "descendant::w:numberingChange|descendant::w:rPrChange|descendant::w:pPrChange|" +
                "descendant::w:rPrChange|descendant::w:sectPrChange|descendant::w:tcPrChange|" +
                "descendant::w:tblGridChange|descendant::w:tblPrChange|descendant::w:tblPrExChange|" +
                "descendant::w:trPrChange|descendant::w:trackRevisions";
        
        /// <summary>
        /// Generates xlsx as memory stream of data passed in
        /// </summary>
        /// <param name="ms">memory stream to hold data</param>
        /// <param name="data">XML data to create file</param>
        public void GenerateXlsxFromXmlV3(MemoryStream ms, XmlDocument data) {
            // The package is created directly over the caller's stream, so ms holds the finished
            // xlsx only after Close runs at the end of this method.
            SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(ms, SpreadsheetDocumentType.Workbook);
            WorkbookPart workbookpart = spreadsheetDocument.AddWorkbookPart();
            workbookpart.Workbook = new Workbook();

            spreadsheetDocument.WorkbookPart.Workbook.AppendChild(new FileVersion { ApplicationName = "Microsoft Office Excel" });

            // One worksheet with an empty SheetData; every cell is later added to this SheetData
            // by InsertCellInWorksheetV3.
            WorksheetPart worksheetPart = workbookpart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet(new SheetData());

            // Styles are created before any cell is written because the StyleIndex values 1, 2 and
            // 3 used below point into the cell format list built by CreateStylesheetV3.
            WorkbookStylesPart stylesPart = workbookpart.AddNewPart<WorkbookStylesPart>();
            stylesPart.Stylesheet = CreateStylesheetV3();
            stylesPart.Stylesheet.Save();

            // The Sheet entry links the worksheet part by its relationship id, and the visible
            // sheet name comes from the ExcelExportDefaultSheetName setting.
            Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.AppendChild(new Sheets());
            Sheet sheet = new Sheet() {
                Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart),
                SheetId = 1,
                Name = _database.GetSysSetting("ExcelExportDefaultSheetName")
            };
            sheets.Append(sheet);
            
            // Expected input shape: child 0 of the document's first node is the header row, whose
            // children are header cells, and child 1 is the body container, whose children are
            // rows of cells. count is the number of header cells, and it decides how many columns
            // get a width.
            int count = data.FirstChild.ChildNodes[0].ChildNodes.Count;
            for (int i = 0; i <= (count - 1); ++i) {
                try {
                    // Header cell i sets the width of one-based column i + 1, so the first header
                    // cell sizes column A. Any failure while reading or converting its colWidth
                    // attribute, such as a missing attribute, goes to the catch, which uses the
                    // ExcelExportDefaultColumnValue setting instead.
                    SetColumnWidth(worksheetPart.Worksheet, Convert.ToUInt32(i + 1), Convert.ToDouble(data.FirstChild.ChildNodes[0].ChildNodes[i].Attributes["colWidth"].Value));
                }
                catch (Exception) {
                    //in the case that the colWidth is not in the xml
                    SetColumnWidth(worksheetPart.Worksheet, Convert.ToUInt32(i + 1), Convert.ToDouble(_database.GetSysSetting("ExcelExportDefaultColumnValue")));
                }
            }

            // get or create sharestring part
            SharedStringTablePart shareStringPart = spreadsheetDocument.WorkbookPart.GetPartsOfType<SharedStringTablePart>().Any()
                ? spreadsheetDocument.WorkbookPart.GetPartsOfType<SharedStringTablePart>().First()
                : spreadsheetDocument.WorkbookPart.AddNewPart<SharedStringTablePart>();

            // insert column headers
            uint rowCnt = 1;
            // Header cells are written to sheet row 1, starting at column A.
            string colRef = "A";
            // iter counts header cells; colRef advances only while more headers remain, so after
            // the loop it names the last header column. With three headers it goes A, B, C and
            // ends at C, not D.
            int iter = 1;
            foreach (XmlNode item in data.FirstChild.ChildNodes[0]) {
                string cellValue = item.InnerText;
                // Style index 1 selects the header cell format, which uses the bold header font
                // and the header fill.
                uint rowType = 1;
                
                // The header row height comes from the rowHeight attribute on the header node. If
                // that attribute is missing, or the insert fails for any other reason, the insert
                // runs again with the ExcelExportRowHeight setting.
                try {
                    //pass rowHeight from xml
                    InsertCellInWorksheetV3(colRef, rowCnt, cellValue, rowType, worksheetPart, shareStringPart, (Int32)rowType, data.FirstChild.ChildNodes[0].Attributes["rowHeight"].Value);
                } catch (Exception) {
                    //if no rowHeight in xml pass default value from db
                    InsertCellInWorksheetV3(colRef, rowCnt, cellValue, rowType, worksheetPart, shareStringPart, (Int32)rowType, _database.GetSysSetting("ExcelExportRowHeight"));
                }
                    
                // increment column 
                if (iter < data.FirstChild.ChildNodes[0].ChildNodes.Count) {
                    colRef = IncrementColRefV3(colRef);
                    ++iter;
                }
            }
            
            // set autofilter
            AutoFilter autoFilter = new AutoFilter() { Reference = "A1:" + colRef + rowCnt };
            // The filter covers only the header row, from A1 to the last header column: three
            // headers give A1:C1, and with no headers colRef stays A, giving A1:A1.
            worksheetPart.Worksheet.Append(autoFilter);
            // Each body row takes the next sheet row, so the first body row lands on row 2. Its
            // cells restart at column A and advance once per cell, however many header columns
            // exist.
            foreach (XmlNode bodyRow in data.FirstChild.ChildNodes[1]) {                
                ++rowCnt;
                colRef = "A";
                // Rows alternate between two styles: even sheet rows use format 2 (row fill) and
                // odd rows use format 3 (alternate fill). Row 2 gets 2, row 3 gets 3 and row 4
                // gets 2 again.
                uint rowType = (uint)(rowCnt % 2 == 0 ? 2 : 3);
                foreach (XmlNode item in bodyRow.ChildNodes) {
                    string cellValue = item.InnerText;
                    uint rowIndex = rowCnt;                        
                    try {
                        // The body row height comes from the row node's own rowHeight attribute
                        // and falls back to ExcelExportRowHeight on any failure.
                        InsertCellInWorksheetV3(colRef, rowIndex, cellValue, rowType, worksheetPart, shareStringPart, (Int32)rowType, bodyRow.Attributes["rowHeight"].Value);
                    } catch (Exception) {
                        //if no rowHeight in xml pass default value from db
                        InsertCellInWorksheetV3(colRef, rowIndex, cellValue, rowType, worksheetPart, shareStringPart, (Int32)rowType, _database.GetSysSetting("ExcelExportRowHeight"));
                    }
                    // increment column name
                    colRef = IncrementColRefV3(colRef);
                }                
                
            }        
            
            // Saving the workbook and closing the package flushes all parts into ms; the caller
            // reads the stream after this method returns.
            spreadsheetDocument.WorkbookPart.Workbook.Save();
            spreadsheetDocument.Close();
        }
        
        /// <summary>
        /// Returns the column letters one step to the right of lastRef, using bijective base 26
        /// where A is 1 and Z is 26. The input is upper-cased first and is expected to contain only
        /// letters.
        /// </summary>
        internal string IncrementColRefV3(string lastRef) {            
            var arr = lastRef.ToUpperInvariant().ToCharArray();
            int columnNumber = 0;
            // Letters to number, most significant first: 'AZ' gives 1 * 26 + 26 = 52.
            foreach (var c in arr) {
                columnNumber *= 26;
                columnNumber += (c - 'A' + 1);
            }
            // The next column: 52 becomes 53.
            columnNumber++;
            var colRef = string.Empty;
            // Number back to letters, least significant first. 53 gives mod = 52 % 26 = 0, so 'A',
            // then (53 - 0) / 26 = 2; 2 gives mod 1, so 'B', then 0. The result is 'BA'.
            // Subtracting 1 before the modulo lets Z map to 26 with no zero digit, so 'Z' becomes
            // 'AA'.
            while (columnNumber > 0) {
                var mod = (columnNumber - 1) % 26;
                colRef = Convert.ToChar('A' + mod) + colRef;
                columnNumber = (columnNumber - mod) / 26;
            }
            return colRef;
        }
        
        /// <summary>
        /// Writes cellValue as a shared-string cell at columnName + rowIndex and creates the row or
        /// the cell when it is missing. The row height is reset on every call, so the last call for
        /// a row decides its height. styleIndex applies only to a newly created cell; an existing
        /// cell keeps its style and only its value changes.
        /// </summary>
        internal void InsertCellInWorksheetV3(string columnName, uint rowIndex, string cellValue, uint styleIndex, WorksheetPart worksheetPart, SharedStringTablePart shareStringPart, int RowType, string rowHeight) {
            Worksheet worksheet = worksheetPart.Worksheet;
            SheetData sheetData = worksheet.GetFirstChild<SheetData>();
            string cellReference = columnName + rowIndex;
            Row row;
            // check if existing row
            if (sheetData.Elements<Row>().Count(r => r.RowIndex.Value == rowIndex) != 0) {
                row = sheetData.Elements<Row>().First(r => r.RowIndex.Value == rowIndex);
            }
            else {
                // insert new row
                row = new Row();
                row.RowIndex = Convert.ToUInt32(rowIndex);
                sheetData.Append(row);
            }
            
            
            //adding rowheight to all rows                    
            row.Height = Convert.ToDouble(rowHeight);
            row.CustomHeight = true;
                        
            // check if exist cell
            Cell cell = new Cell() { StyleIndex = styleIndex };
            // Cells are likewise appended after the existing ones, so within a row the columns
            // must arrive from left to right.
            if (row.Elements<Cell>().Any(c => c.CellReference.Value == cellReference)) {
                cell = row.Elements<Cell>().First(c => c.CellReference.Value == cellReference);
            }
            else { //if cell doesnt exist
                cell.CellReference = cellReference;
                row.Append(cell);
            }
            // The text is deduplicated in the shared string table; the cell stores only the
            // returned index, typed as SharedString.
            int stringIndex = InsertSharedStringItemV3(cellValue, shareStringPart);

            cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
            cell.CellValue = new CellValue(stringIndex.ToString());
            // Saving after every cell rewrites the whole worksheet part each time, so the cost
            // grows with the size of the sheet.
            worksheet.Save();
        }
        
        /// <summary>
        /// Returns the zero-based position of text in the shared string table and appends the text
        /// when it is absent. With items ['Name', 'Qty'], 'Qty' returns 1, while a new 'Price' is
        /// appended and returns 2. The scan is linear, and the comparison is an exact,
        /// case-sensitive match on InnerText.
        /// </summary>
        internal int InsertSharedStringItemV3(string text, SharedStringTablePart shareStringPart) {            
            // The table is created lazily on the first insert into a new part.
            if (shareStringPart.SharedStringTable == null) {
                shareStringPart.SharedStringTable = new SharedStringTable();
            }
            int index = 0;
            foreach (SharedStringItem item in shareStringPart.SharedStringTable.Elements<SharedStringItem>()) {
                if (item.InnerText == text) {   //we found the index 
                    return index;
                }
                //recieved no match on the text.
                index++;
            }

            // After the loop, index equals the item count, which is exactly the position of the
            // appended item.
            shareStringPart.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));
            shareStringPart.SharedStringTable.Save();
            return index;
        }

        #region styling 
        internal Stylesheet CreateStylesheetV3() {
            // x14ac is declared ignorable through markup compatibility, so readers that do not
            // know that namespace skip it.
            Stylesheet stylesheet = new Stylesheet() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "x14ac" } };
            stylesheet.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            stylesheet.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");
       
            /*
            * fonts
            */
            Fonts fonts = new Fonts() { Count = 2, KnownFonts = true };
            Font headerFont = new Font(
                new FontSize { Val = Convert.ToDouble(_database.GetSysSetting("ExcelExportHeaderFontHeight")) },
                new Bold { Val = true },
                new Color { Rgb = _database.GetSysSetting("ExcelExportHeaderFG") },
                new FontName { Val = _database.GetSysSetting("ExcelExportHeaderFontStyle") }
                );

            Font rowFont = new Font(
                new FontSize { Val = Convert.ToDouble(_database.GetSysSetting("ExcelExportRowFontHeight")) },
                new Color { Rgb = _database.GetSysSetting("ExcelExportCellFG") },
                new FontName { Val = _database.GetSysSetting("ExcelExportRowFontStyle") }
                );
            
            fonts.Append(headerFont);
            fonts.Append(rowFont);

            /*
             * fills
             */
            Fills fills = new Fills() { Count = 5 };  //if we are including alt rows we need to make this a 5
            // The first two fills are the reserved none and gray125 patterns, so the custom fills
            // start at index 2.
            Fill fillDefault = new Fill(new PatternFill() { PatternType = PatternValues.None });
            Fill fillLightGray = new Fill(new PatternFill() { PatternType = PatternValues.Gray125 });
            Fill headerFill = new Fill(new PatternFill { PatternType = PatternValues.Solid, ForegroundColor = new ForegroundColor { Rgb = _database.GetSysSetting("ExcelExportHeaderBG") } });
            // The row and alternate fills are solid patterns in the configured foreground colours.
            Fill rowFill = new Fill(new PatternFill { PatternType = PatternValues.Solid, ForegroundColor = new ForegroundColor { Rgb = _database.GetSysSetting("ExcelExportRowBG") }, BackgroundColor = new BackgroundColor { Indexed = 64 } });
            Fill rowAlt = new Fill(new PatternFill { PatternType = PatternValues.Solid, ForegroundColor = new ForegroundColor { Rgb = _database.GetSysSetting("ExcelExportRowAlt") }, BackgroundColor = new BackgroundColor { Indexed = 64 } });
            fills.Append(fillDefault);
            fills.Append(fillLightGray);
            fills.Append(headerFill);
            fills.Append(rowFill);
            fills.Append(rowAlt);

            /*
            * borders
            */
            Borders borders = new Borders { Count = 2 };    //if adding alt rows or border columns this will need to be 3
            // Border 0 draws no lines; the default and header formats use it.
            Border defaultBorder = new Border {
                LeftBorder = new LeftBorder(),
                RightBorder = new RightBorder(),
                TopBorder = new TopBorder(),
                BottomBorder = new BottomBorder(),
                DiagonalBorder = new DiagonalBorder()
            };
            //light-gray borders on all sides
            Border rowBorder = new Border {
                LeftBorder = new LeftBorder { Style = BorderStyleValues.Thin, Color = new Color { Rgb = _database.GetSysSetting("ExcelExportRowBottomBorder") } },
                RightBorder = new RightBorder { Style = BorderStyleValues.Thin, Color = new Color { Rgb = _database.GetSysSetting("ExcelExportRowBottomBorder") } },
                TopBorder = new TopBorder { Style = BorderStyleValues.Thin, Color = new Color { Rgb = _database.GetSysSetting("ExcelExportRowBottomBorder") } },
                BottomBorder = new BottomBorder { Style = BorderStyleValues.Thin, Color = new Color { Rgb = _database.GetSysSetting("ExcelExportRowBottomBorder") } },
                DiagonalBorder = new DiagonalBorder()
            };
            // Border 1 draws thin lines on all four sides in the ExcelExportRowBottomBorder
            // colour, and both body row formats refer to it.
            borders.Append(defaultBorder);
            borders.Append(rowBorder);
            
            /*
            * CellFormats originally cellStyles but changed to work for our issues
            */
            CellStyleFormats cellStyleFormats = new CellStyleFormats() { Count = 1 };
            // The single cell style format, entry 0, is the base that every cell format below
            // points to through FormatId = 0.
            CellFormat cellFormatBody = new CellFormat {
                NumberFormatId = 0,
                FontId = 1,
                FillId = 0,
                BorderId = 0
            };
            cellStyleFormats.Append(cellFormatBody);
            
            // The order of these appends fixes the StyleIndex values callers use: 0 default, 1
            // header, 2 body row, 3 alternate body row. ApplyFill is set only on the three
            // coloured formats.
            CellFormats cellFormats = new CellFormats() { Count = 4 };
            CellFormat cellFormatDefault = new CellFormat { NumberFormatId = 0, FontId = 1, FillId = 0, BorderId = 0, FormatId = 0 };
            CellFormat cellFormatHeader = new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 2, BorderId = 0, FormatId = 0, ApplyFill = true };
            CellFormat cellFormatRow = new CellFormat { NumberFormatId = 0, FontId = 1, FillId = 3, BorderId = 1, FormatId = 0, ApplyFill = true };
            CellFormat cellFormatRowAlt = new CellFormat { NumberFormatId = 0, FontId = 1, FillId = 4, BorderId = 1, FormatId = 0, ApplyFill = true };
            cellFormats.Append(cellFormatDefault);
            cellFormats.Append(cellFormatHeader);
            cellFormats.Append(cellFormatRow);
            cellFormats.Append(cellFormatRowAlt);

            CellStyles cellStyles = new CellStyles() { Count = 1 };
            // The built-in Normal style is mapped to cell style format 0.
            CellStyle cellStyleNormal = new CellStyle {
                Name = "Normal",
                FormatId = 0,
                BuiltinId = 0
            };
            
            cellStyles.Append(cellStyleNormal);
            
            // append parts that are in order
            stylesheet.Append(fonts);
            // The schema fixes the element sequence fonts, fills, borders, cellStyleXfs, cellXfs,
            // cellStyles, and these appends follow it.
            stylesheet.Append(fills);
            stylesheet.Append(borders);
            stylesheet.Append(cellStyleFormats);
            stylesheet.Append(cellFormats);
            stylesheet.Append(cellStyles);

            return stylesheet;
        }

        /// <summary>
        /// Set column width
        /// </summary>
        /// <param name="worksheet">worksheet</param>
        /// <param name="Index">one-based column index</param>
        /// <param name="dwidth">column width</param>
        private static void SetColumnWidth(Worksheet worksheet, UInt32 Index, DoubleValue dwidth) {
            // Each call creates its own Columns element holding one Column with Min = Max = Index
            // and a custom width, and inserts it after the worksheet's SheetFormatProperties
            // child.
            Columns columns = worksheet.GetFirstChild<Columns>();
            columns = new Columns();
            Column column1 = new Column() {
                Min = Index,
                Max = Index,
                Width = dwidth,
                CustomWidth = true
            };
            columns.Append(column1);
            worksheet.InsertAfter(columns, worksheet.GetFirstChild<SheetFormatProperties>());
        }
        #endregion

        #region -- Beta
        /// <summary>
        /// Follows the same pipeline as GenerateXlsxFromXmlV3 but uses the fixed fonts of
        /// CreateStylesheet and the sheet name "Exported Data", and sets no column widths and no
        /// row heights.
        /// </summary>
        public void GenerateXlsxFromXml(MemoryStream ms, XmlDocument data) {
            SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(ms, SpreadsheetDocumentType.Workbook);
            WorkbookPart workbookpart = spreadsheetDocument.AddWorkbookPart();
            workbookpart.Workbook = new Workbook();

            spreadsheetDocument.WorkbookPart.Workbook.AppendChild(new FileVersion { ApplicationName = "Microsoft Office Excel" });

            WorksheetPart worksheetPart = workbookpart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet(new SheetData());

            WorkbookStylesPart stylesPart = workbookpart.AddNewPart<WorkbookStylesPart>();
            stylesPart.Stylesheet = CreateStylesheet();
            stylesPart.Stylesheet.Save();

            Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.AppendChild(new Sheets());
            Sheet sheet = new Sheet() {
                Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart),
                SheetId = 1,
                Name = "Exported Data"
            };
            sheets.Append(sheet);

            // get or create sharestring part
            SharedStringTablePart shareStringPart = spreadsheetDocument.WorkbookPart.GetPartsOfType<SharedStringTablePart>().Count() > 0
                ? spreadsheetDocument.WorkbookPart.GetPartsOfType<SharedStringTablePart>().First()
                : spreadsheetDocument.WorkbookPart.AddNewPart<SharedStringTablePart>();

            // insert column headers
            uint rowCnt = 1;
            // As in the V3 method, colRef names the last header column once the header loop ends.
            string colRef = "A";
            int iter = 1;
            foreach (XmlNode item in data.FirstChild.ChildNodes[0]) {
                string cellValue = item.InnerText;
                uint rowType = 1;
                InsertCellInWorksheet(colRef, rowCnt, cellValue, rowType, worksheetPart, shareStringPart);
                // increment colref
                if (iter < data.FirstChild.ChildNodes[0].ChildNodes.Count) {
                    colRef = IncrementColRef(colRef);
                    ++iter;
                }
            }

            // set autofilter
            AutoFilter autoFilter = new AutoFilter() { Reference = "A1:" + colRef + rowCnt };
            // The filter spans row 1 from A1 to the last header column.
            worksheetPart.Worksheet.Append(autoFilter);
            foreach (XmlNode bodyRow in data.FirstChild.ChildNodes[1]) {
                ++rowCnt;
                colRef = "A";
                // Even sheet rows get format 2 and odd rows get format 3, starting with format 2
                // on row 2.
                uint rowType = (uint)(rowCnt % 2 == 0 ? 2 : 3);
                foreach (XmlNode item in bodyRow.ChildNodes) {
                    string cellValue = item.InnerText;
                    uint rowIndex = rowCnt;
                    InsertCellInWorksheet(colRef, rowIndex, cellValue, rowType, worksheetPart, shareStringPart);
                    // increment column name
                    colRef = IncrementColRef(colRef);
                }
            }

            spreadsheetDocument.WorkbookPart.Workbook.Save();
            spreadsheetDocument.Close();
        }

        /// <summary>
        /// Same bijective base-26 step as IncrementColRefV3: 'Z' gives 'AA' and 'AZ' gives 'BA'.
        /// </summary>
        internal string IncrementColRef(string lastRef) {
            var arr = lastRef.ToUpperInvariant().ToCharArray();
            int columnNumber = 0;
            foreach (var c in arr) {
                columnNumber *= 26;
                columnNumber += (c - 'A' + 1);
            }
            columnNumber++;
            var colRef = string.Empty;
            while (columnNumber > 0) {
                var mod = (columnNumber - 1) % 26;
                colRef = Convert.ToChar('A' + mod) + colRef;
                columnNumber = (columnNumber - mod) / 26;
            }
            return colRef;
        }

        /// <summary>
        /// Same find-or-create logic as InsertCellInWorksheetV3, without touching the row height;
        /// an existing cell keeps its style.
        /// </summary>
        internal void InsertCellInWorksheet(string columnName, uint rowIndex, string cellValue, uint styleIndex, WorksheetPart worksheetPart, SharedStringTablePart shareStringPart) {
            Worksheet worksheet = worksheetPart.Worksheet;
            SheetData sheetData = worksheet.GetFirstChild<SheetData>();
            string cellReference = columnName + rowIndex;
            Row row;
            // check if existing row
            if (sheetData.Elements<Row>().Where(r => r.RowIndex.Value == rowIndex).Count() != 0) {
                row = sheetData.Elements<Row>().Where(r => r.RowIndex.Value == rowIndex).First();
            }
            else {
                // insert new row
                row = new Row();
                row.RowIndex = Convert.ToUInt32(rowIndex);
                sheetData.Append(row);
            }

            // check if exist cell
            Cell cell = new Cell() { StyleIndex = styleIndex };
            if (row.Elements<Cell>().Where(c => c.CellReference.Value == cellReference).Count() > 0) {
                cell = row.Elements<Cell>().Where(c => c.CellReference.Value == cellReference).First();
            }
            else {
                cell.CellReference = cellReference;
                row.Append(cell);
            }
            int stringIndex = InsertSharedStringItem(cellValue, shareStringPart);
            cell.CellValue = new CellValue(stringIndex.ToString());
            cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
            worksheet.Save();
        }

        /// <summary>
        /// Same lookup-or-append as InsertSharedStringItemV3; returns the text's zero-based
        /// position in the table.
        /// </summary>
        internal int InsertSharedStringItem(string text, SharedStringTablePart shareStringPart) {
            if (shareStringPart.SharedStringTable == null) {
                shareStringPart.SharedStringTable = new SharedStringTable();
            }
            int index = 0;
            foreach (SharedStringItem item in shareStringPart.SharedStringTable.Elements<SharedStringItem>()) {
                if (item.InnerText == text) {   //we found the index 
                    return index;
                }
                //recieved no match on the text.
                index++;

            }

            shareStringPart.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));
            shareStringPart.SharedStringTable.Save();
            return index;
        }

        #region styling 
        /// <summary>
        /// Uses the same index layout as CreateStylesheetV3 (fonts 0 and 1, fills 2 to 4, borders 0
        /// and 1, formats 0 to 3). The fonts are fixed at size 9 in the minor-scheme Calibri, and
        /// border 1 draws only a thin bottom line.
        /// </summary>
        internal Stylesheet CreateStylesheet() {
            Stylesheet stylesheet = new Stylesheet() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "x14ac" } };
            stylesheet.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            stylesheet.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");
            /* 
             * fonts
             */
            Fonts fonts = new Fonts() { Count = 2, KnownFonts = true };
            Font headerFont = new Font(
                new FontSize { Val = 9 },
                new Bold(),
                new Color { Rgb = _database.GetSysSetting("ExcelExportHeaderFG") },
                new FontName { Val = "Calibri" },
                new FontFamilyNumbering { Val = 2 },
                new FontScheme { Val = FontSchemeValues.Minor }
                );

            Font rowFont = new Font(
                new FontSize { Val = 9 },
                new Color { Rgb = _database.GetSysSetting("ExcelExportCellFG") },
                new FontName { Val = "Calibri" },
                new FontFamilyNumbering { Val = 2 },
                new FontScheme { Val = FontSchemeValues.Minor }
                );

            fonts.Append(headerFont);
            fonts.Append(rowFont);

            /*
             * fills
             */
            Fills fills = new Fills() { Count = 5 };  //if we are including alt rows we need to make this a 5
            Fill fillDefault = new Fill(new PatternFill() { PatternType = PatternValues.None });
            Fill fillLightGray = new Fill(new PatternFill() { PatternType = PatternValues.Gray125 });
            Fill headerFill = new Fill(new PatternFill { PatternType = PatternValues.Solid, ForegroundColor = new ForegroundColor { Rgb = _database.GetSysSetting("ExcelExportHeaderBG") }, BackgroundColor = new BackgroundColor { Indexed = 64 } });
            Fill rowFill = new Fill(new PatternFill { PatternType = PatternValues.Solid, ForegroundColor = new ForegroundColor { Rgb = _database.GetSysSetting("ExcelExportRowBG") }, BackgroundColor = new BackgroundColor { Indexed = 64 } });
            Fill rowAlt = new Fill(new PatternFill { PatternType = PatternValues.Solid, ForegroundColor = new ForegroundColor { Rgb = _database.GetSysSetting("ExcelExportRowAlt") }, BackgroundColor = new BackgroundColor { Indexed = 64 } });
            fills.Append(fillDefault);
            fills.Append(fillLightGray);
            fills.Append(headerFill);
            fills.Append(rowFill);
            fills.Append(rowAlt);

            /*
            * borders
            */
            Borders borders = new Borders { Count = 2 };    //if adding alt rows or border columns this will need to be 3
            Border defaultBorder = new Border {
                LeftBorder = new LeftBorder(),
                RightBorder = new RightBorder(),
                TopBorder = new TopBorder(),
                BottomBorder = new BottomBorder(),
                DiagonalBorder = new DiagonalBorder()
            };
            // Border 1 here has only a bottom line in the configured colour, and body row formats
            // 2 and 3 use it.
            Border noTopBorder = new Border {
                LeftBorder = new LeftBorder(),
                RightBorder = new RightBorder(),
                TopBorder = new TopBorder(),
                //light-gray bottom border
                BottomBorder = new BottomBorder {
                    Style = BorderStyleValues.Thin,
                    Color = new Color { Rgb = _database.GetSysSetting("ExcelExportRowBottomBorder") }
                },
                DiagonalBorder = new DiagonalBorder()
            };
            borders.Append(defaultBorder);
            borders.Append(noTopBorder);

            /*
            * CellFormats originally cellStyles but changed to work for our issues
            */
            CellStyleFormats cellStyleFormats = new CellStyleFormats() { Count = 1 };
            CellFormat cellFormatBody = new CellFormat {
                NumberFormatId = 0,
                FontId = 1,
                FillId = 0,
                BorderId = 0
            };
            cellStyleFormats.Append(cellFormatBody);

            CellFormats cellFormats = new CellFormats() { Count = 4 };
            CellFormat cellFormatDefault = new CellFormat { NumberFormatId = 0, FontId = 1, FillId = 0, BorderId = 0, FormatId = 0 };
            CellFormat cellFormatHeader = new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 2, BorderId = 0, FormatId = 0, ApplyFill = true };
            CellFormat cellFormatRow = new CellFormat { NumberFormatId = 0, FontId = 1, FillId = 3, BorderId = 1, FormatId = 0, ApplyFill = true };
            CellFormat cellFormatRowAlt = new CellFormat { NumberFormatId = 0, FontId = 1, FillId = 4, BorderId = 1, FormatId = 0, ApplyFill = true };
            cellFormats.Append(cellFormatDefault);
            cellFormats.Append(cellFormatHeader);
            cellFormats.Append(cellFormatRow);
            cellFormats.Append(cellFormatRowAlt);


            CellStyles cellStyles = new CellStyles() { Count = 1 };

            CellStyle cellStyleNormal = new CellStyle {
                Name = "Normal",
                FormatId = 0,
                BuiltinId = 0
            };

            cellStyles.Append(cellStyleNormal);

            // append parts that are in order
            stylesheet.Append(fonts);
            stylesheet.Append(fills);
            stylesheet.Append(borders);
            stylesheet.Append(cellStyleFormats);
            stylesheet.Append(cellFormats);
            stylesheet.Append(cellStyles);

            return stylesheet;
        }
        #endregion


        #endregion

        #region Documents Database methods
        /// <summary>
        /// Strips any backslash-separated folder prefix from fileName before storing it, so
        /// folder\sub\report.docx becomes report.docx. Forward slashes are kept, and a null
        /// fileName throws at Contains.
        /// </summary>
        public Document Upload(long userID, string userName, long documentID, int entityID, long itemID, short documentTypeID, long documentStoreLocationID, string fileName, string contentType, byte[] fileContents) {
            fileName = fileName.Contains("\\") ? fileName.Substring(fileName.LastIndexOf("\\") + 1) : fileName;
            return _database.UploadFile(userID, userName, documentID, entityID, itemID, documentTypeID, documentStoreLocationID, fileName, contentType, fileContents);
        }

        /// <summary>
        /// sourceDocumentIDs is passed through unchanged, and the returned pair comes straight from
        /// CopyDocuments.
        /// </summary>
        public KeyValuePair<long, string> Copy(long userID, string sourceDocumentIDs, int targetEntityID, long targetItemID) {
            return _database.CopyDocuments(userID, sourceDocumentIDs, targetEntityID, targetItemID);
        }

        public Document Get(long documentID) {
            return _database.GetDocument(documentID);
        }

        public IEnumerable<Document> Get(int entityID, long itemID) {
            return _database.GetDocuments(entityID, itemID);
        }

        /// <summary>
        /// Builds a new document from a Word template. It takes the first stored copy of the
        /// template, fetches an XML data record for the template's own entity and itemID, and turns
        /// each descendant element into a name/value pair. It then fills the [[NAME]] placeholders
        /// and uploads the result under the template's name and MIME type, with -1 as the document
        /// id. Each failing step throws a plain Exception with its own message.
        /// </summary>
        public Document Create(long userID, string userName, long templateDocumentID, int entityID, long itemID, short documentTypeID, long documentStoreLocationID) {
            IEnumerable<DocumentStore> templateStores = _database.GetDocumentStores(templateDocumentID);
            // A null store list and an empty one are both reported as a missing template.
            if (templateStores == null) throw new Exception("System could not find the document template.");

            // Only the first store is used when the template has several.
            DocumentStore template = templateStores.FirstOrDefault();
            if (template == null) throw new Exception("System could not find the document template.");

            //Get data to populate document
            XElement templateData = _database.GetDocumentTemplateData(template.Document.EntityID, itemID);
            // The data query uses the template document's EntityID, not the entityID argument,
            // which is used only for the upload.
            if (templateData == null) throw new Exception("System could not retrieve the data needed to populate the document template.");
            // Every descendant becomes a pair keyed by its local name, including container
            // elements whose Value joins their children's text. When names repeat, the first pair
            // fills the placeholder and a later pair finds none left.
            List<KeyValuePair<string, string>> templateValues = templateData.Descendants().Select(d => new KeyValuePair<string, string>(d.Name.LocalName, d.Value)).ToList();
            // A data record with no descendant elements counts as a failure.
            if (templateValues.Count == 0) throw new Exception("System failed to convert the data necessary to fill the document template.");

            // Create memory stream and load document
            byte[] fileContent = FillTemplatedDocument(template.ContentBLOB, templateValues);
            // FillTemplatedDocument returns null only for a null value list, which ToList never
            // produces, so template errors arrive here as exceptions.
            if (fileContent == null) throw new Exception("Document template failed to generate.");

            return _database.UploadFile(userID, userName, -1, entityID, itemID, documentTypeID, documentStoreLocationID, template.Name, template.MimeType, fileContent);
        }

        public void UpdateItemID(long userID, long entityID, long oldItemID, long newItemID) {
            _database.UpdateDocumentItemID(userID, entityID, oldItemID, newItemID);
        }

        public string Delete(long userID, long documentID) {
            return _database.Delete(userID, documentID);
        }

        /// <summary>
        /// Parses two hex digits per byte, so '0AFF' gives {0x0A, 0xFF}. The length is halved with
        /// integer division, so an odd trailing character is ignored, and a non-hex pair makes
        /// int.Parse throw.
        /// </summary>
        public static byte[] HexStringToByteArray(string s) {
            var bytes = new byte[s.Length/2];
            for (var index = 0; index < bytes.Length; ++index)
                bytes[index] = (byte) int.Parse(s.Substring(2*index, 2), NumberStyles.HexNumber);
            return bytes;
        }

        /// <summary>
        /// Writes each byte as two upper-case hex digits, high nibble first, so 0x3C gives '3C'.
        /// Null or empty input returns null rather than an empty string.
        /// </summary>
        public static string ByteArrayToHexString(byte[] buffer) {
            if (buffer == null || buffer.Length == 0) return null;

            byte nibble = 0;
            var offset = 0;
            var stringBuilder = new StringBuilder(buffer.Length*2);
            while (offset < buffer.Length) {
                // Masks the top four bits and shifts them down to get the high nibble, 0 to 15,
                // which indexes the digit string.
                nibble = (byte) (buffer[offset] & 240);
                nibble = (byte) (nibble >> 4);
                nibble &= 15;
                stringBuilder.Append("0123456789ABCDEF"[nibble]);
                // The low four bits give the second digit.
                nibble = (byte) (buffer[offset] & 15);
                stringBuilder.Append("0123456789ABCDEF"[nibble]);
                ++offset;
            }

            return stringBuilder.ToString();
        }
            
        #endregion

        #region Utility methods
        /// <summary>
        /// Creates a fresh converter on every call: the loader is built from its registered ProgID,
        /// the printer object is loaded through it, and the chosen job goes into its field with all
        /// three timeouts set to 36000000. Only that field is replaced; the other keeps whatever an
        /// earlier call left in it. If the ProgID is not registered, GetTypeFromProgID returns null
        /// and CreateInstance throws.
        /// </summary>
        private void CreateConverterInstance(bool isExtendPrintJob) {
            var type = Type.GetTypeFromProgID("easyPDF.Loader.6");

            Loader loader = (Loader)Activator.CreateInstance(type);

            Printer printer = (Printer)loader.LoadObject("easyPDF.Printer.6");
            if (isExtendPrintJob) {
                _extPrinterJob = printer.IEExtendedPrintJob;
                _extPrinterJob.InitializationTimeout = 36000000;
                _extPrinterJob.PageConversionTimeout = 36000000;
                _extPrinterJob.FileConversionTimeout = 36000000;
            }
            else {
                _printerJob = printer.PrintJob;
                _printerJob.InitializationTimeout = 36000000;
                _printerJob.PageConversionTimeout = 36000000;
                _printerJob.FileConversionTimeout = 36000000;
            }
        }

        /// <summary>
        /// converts input file to PDF format
        /// </summary>
        /// <param name="isExtendPrintJob">whether to use the extended print job or top-level one</param>
        /// <param name="inputPath">input file to convert. Supported formats: Download Supported File Formats list.pdf</param>
        public byte[] ConvertToPdf(bool isExtendPrintJob, string inputPath) {
            // Converts the file at inputPath and returns whatever PrintOut2 returns. A
            // COMException from setup or conversion goes to CheckPdfConversionError, which always
            // throws, so the method either returns the bytes or throws.
            byte[] PdfFileBytes = null;
            try {
                CreateConverterInstance(isExtendPrintJob);

                if (isExtendPrintJob) {
                    PdfFileBytes = _extPrinterJob.PrintOut2(inputPath);
                }
                else {
                    PdfFileBytes = _printerJob.PrintOut2(inputPath);
                }
            }
            catch (COMException e) {
                CheckPdfConversionError(isExtendPrintJob, e);
            }
            return PdfFileBytes;
        }

        /// <summary>
        /// converts input file to PDF format, writing the output in output path
        /// </summary>
        /// <param name="isExtendPrintJob">whether to use the extended print job or top-level one</param>
        /// <param name="inputPath">input file to convert. Supported formats: Download Supported File Formats list.pdf</param>
        /// <param name="outputPath">as the PDF version output path</param>
        public void ConvertToPdf(bool isExtendPrintJob, string inputPath, out string outputPath) {
            // outputPath is set first so the out parameter is assigned before anything can throw.
            outputPath = "";
            try {
                CreateConverterInstance(isExtendPrintJob);
                // The output path replaces the text after the last '.' with 'pdf', so
                // 'report.final.docx' gives 'report.final.pdf'. With no '.', the extension is the
                // whole path and outputPath becomes just 'pdf'.
                string[] pathParts = inputPath.Split('.');
                string fileExtension = pathParts.LastOrDefault();
                outputPath = inputPath.Substring(0, inputPath.Length - fileExtension.Length) + "pdf";

                if (isExtendPrintJob) {
                    // PrintOut writes the PDF to outputPath; this overload returns nothing, so the
                    // caller reads the result from that path.
                    _extPrinterJob.PrintOut(inputPath, outputPath);
                }
                else {
                    _printerJob.PrintOut(inputPath, outputPath);
                }
            }
            catch (COMException e) {
                CheckPdfConversionError(isExtendPrintJob, e);
            }
        }

        /// <summary>
        /// converts input file to PDF format
        /// </summary>
        /// <param name="isExtendPrintJob">whether to use the extended print job or top-level one</param>
        /// <param name="fileUri">the url of the file stream to convert. Supported formats: Download Supported File Formats list.pdf</param>
        /// <param name="networkCredentials">Network credentials. Not used to retrieve non authenticated file streams</param>
        public byte[] ConvertToPdf(bool isExtendPrintJob, Uri fileUri, ICredentials networkCredentials) {
            // Downloads the file at fileUri with the given credentials, then converts it unless
            // its extension already marks a PDF or one of the listed image types. The extension is
            // the text after the last '.' of the whole URI string, so a query string stays part of
            // it.
            byte[] returnArray = null;
            string[] uriParts = fileUri.ToString().Split('.');
            string fileExtension = uriParts.LastOrDefault();
            // Only an object of exactly type NetworkCredential with an empty user name, password
            // and domain is rejected. Other ICredentials types pass, and a null argument fails at
            // GetType with a NullReferenceException.
            if (networkCredentials.GetType() == typeof(NetworkCredential) && string.IsNullOrEmpty(((NetworkCredential)networkCredentials).UserName) && string.IsNullOrEmpty(((NetworkCredential)networkCredentials).Password) && string.IsNullOrEmpty(((NetworkCredential)networkCredentials).Domain))
                throw new Exception("Network credentials not provided.");

            // Errors from DownloadData are not caught here; only COM errors raised during
            // conversion are turned into messages.
            var webClient = new System.Net.WebClient {Credentials = networkCredentials};
                        
            // The whole file is held in memory before it is converted.
            var fileBytes = webClient.DownloadData(fileUri); 

            if (fileBytes != null) {
                try {
                    CreateConverterInstance(isExtendPrintJob);
                    // needsConversion is false when the lower-cased extension contains pdf, gif,
                    // jpg, jpeg or tiff anywhere, and such bytes are returned exactly as
                    // downloaded. Matching is by substring, so an extension such as 'pdfx' also
                    // counts as PDF.
                    bool needsConversion = fileExtension.ToLower().IndexOf("pdf") == -1 && fileExtension.ToLower().IndexOf("gif") == -1 && fileExtension.ToLower().IndexOf("jpg") == -1 && fileExtension.ToLower().IndexOf("jpeg") == -1 && fileExtension.ToLower().IndexOf("tiff") == -1;
                    if (isExtendPrintJob) {
                        // PrintOut3 converts from memory, and fileExtension tells the converter
                        // the input type.
                        returnArray = (needsConversion) ? _extPrinterJob.PrintOut3(fileBytes, fileExtension) : fileBytes;
                    }
                    else {
                        returnArray = (needsConversion) ? _printerJob.PrintOut3(fileBytes, fileExtension) : fileBytes;
                    }
                }
                catch (COMException e) {
                    CheckPdfConversionError(isExtendPrintJob, e);
                }
            }
            return returnArray;
        }

        /// <summary>
        /// converts input file to PDF format
        /// </summary>
        /// <param name="isExtendPrintJob">whether to use the extended print job or top-level one</param>
        /// <param name="fileBytes">the bytes of the file to convert. Supported formats: Download Supported File Formats list.pdf</param>
        /// <param name="fileExtension">the extesion of the file to convert</param>
        public byte[] ConvertToPdf(bool isExtendPrintJob, byte[] fileBytes, string fileExtension) {
            // In this byte-array overload only an extension containing 'pdf' skips conversion;
            // every other type, images included, goes through PrintOut3.
            byte[] PdfFileBytes = null;
            try {
                CreateConverterInstance(isExtendPrintJob);
                bool needsConversion = fileExtension.ToLower().IndexOf("pdf") == -1;
                if (isExtendPrintJob) {
                    PdfFileBytes = (needsConversion) ? _extPrinterJob.PrintOut3(fileBytes, fileExtension) : fileBytes;
                }
                else {
                    PdfFileBytes = (needsConversion) ? _printerJob.PrintOut3(fileBytes, fileExtension) : fileBytes;
                }
            }
            catch (COMException e) {
                CheckPdfConversionError(isExtendPrintJob, e);
            }
            return PdfFileBytes;
        }

        /// <summary>
        /// Always throws. It starts from the COM error text and, for one specific error code when
        /// the job field is set, appends the job's ConversionResultMessage, plus
        /// PrinterResultMessage for four conversion-result values. The inner throw is caught by the
        /// outer catch and rethrown as a new Exception carrying only the message, so callers never
        /// see the original COMException or its stack.
        /// </summary>
        private void CheckPdfConversionError(bool isExtendPrintJob, COMException exception) {
            try {
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append(exception.Message + ". ");
                if (isExtendPrintJob) {
                    //read conversion result
                    if (exception.ErrorCode == -2147155958 && _extPrinterJob != null) {
                        strBuilder.Append("PRN_R_CONVERSION_FAILED: " + _extPrinterJob.ConversionResultMessage + ". ");
                        var result = _extPrinterJob.ConversionResult;
                        // The printer-level message is added only for these four result values.
                        if (result == prnConversionResult.PRN_CR_CONVERSION ||
                            result == prnConversionResult.PRN_CR_CONVERSION_INIT ||
                            result == prnConversionResult.PRN_CR_CONVERSION_PRINT ||
                            result == prnConversionResult.PRN_CR_NO_FILE_ASSOCIATION) {
                            strBuilder.Append(result + ": " + _extPrinterJob.PrinterResultMessage + ". ");
                        }
                    }
                }
                else {
                    if (exception.ErrorCode == -2147155958 && _printerJob != null) {
                        strBuilder.Append("PRN_R_CONVERSION_FAILED: " + _printerJob.ConversionResultMessage + ". ");
                        var result = _printerJob.ConversionResult;
                        if (result == prnConversionResult.PRN_CR_CONVERSION ||
                            result == prnConversionResult.PRN_CR_CONVERSION_INIT ||
                            result == prnConversionResult.PRN_CR_CONVERSION_PRINT ||
                            result == prnConversionResult.PRN_CR_NO_FILE_ASSOCIATION) {
                            strBuilder.Append(result + ": " + _printerJob.PrinterResultMessage + ". ");
                        }
                    }
                }
                throw new Exception(strBuilder.ToString());
                
            }
            catch (Exception e) {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Opens the template bytes as an editable Word package and refuses documents with tracked
        /// revisions. It then runs ReplaceInDocument once per value with the placeholder '[[' +
        /// upper-cased key + ']]'. Null or empty values become a single space, which also keeps the
        /// replacement non-empty as ReplaceInParagraph requires. Returns null only when
        /// templateValues is null.
        /// </summary>
        private static byte[] FillTemplatedDocument(byte[] documentContent, IEnumerable<KeyValuePair<string, string>> templateValues) {
            if (templateValues == null) return null;
            using (var ms = new MemoryStream()) {
                // The bytes are copied into a new expandable stream rather than wrapped in place,
                // so the package can grow as parts are rewritten.
                ms.Write(documentContent, 0, documentContent.Length);  //Write content to stream

                using (var wordDocument = WordprocessingDocument.Open(ms, true)) {
                    // Check if word document has tracked revisions
                    if (HasTrackedRevisions(wordDocument)) {
                        throw new Exception("Search and replace will not work with documents that contain revision tracking.");
                    }

                    //Load document to xml doc
                    XmlDocument xmlDoc = GetPartXmlDocument(wordDocument.MainDocumentPart);

                    // xmlDoc is loaded once and shared by every ReplaceInDocument call. The main
                    // part is edited in this object, so its replacements accumulate, while notes,
                    // headers and footers are reloaded from their parts on each call. A key 'name'
                    // becomes '[[NAME]]'.
                    foreach (var templateValue in templateValues) {
                        ReplaceInDocument(wordDocument, xmlDoc, "[[" + templateValue.Key.ToUpper() + "]]", !string.IsNullOrEmpty(templateValue.Value) ? templateValue.Value : " ", true);
                    }

                    // After all replacements, the accumulated main XML is written once more to the
                    // document part through System.IO.Packaging.
                    Package package = wordDocument.Package;
                    PackagePart documentPart = package.GetPart(DocumentPartUri);
                    
                    try {
                        using (StreamWriter tw = new StreamWriter(documentPart.GetStream()))  {
                            xmlDoc.Save(tw);
                        }
                    }
                    catch (Exception exc) {
                        throw new Exception("Template Save Failed", exc);
                    }
                    finally {
                        // If reading the part back throws, the part is deleted, recreated with its
                        // earlier URI and content type, and xmlDoc is written into it again; any
                        // failure during that recovery propagates.
                        try {
                            // Validate that we still have a good document
                            XmlDocument stillValidXmlDoc = GetPartXmlDocument(wordDocument.MainDocumentPart);
                        }
                        catch {
                            // Couldn't read the xml document back, reset the document part
                            Uri partUri = package.GetPart(DocumentPartUri).Uri;
                            string contentType = package.GetPart(DocumentPartUri).ContentType;
                            package.DeletePart(DocumentPartUri);
                            documentPart = package.CreatePart(partUri, contentType);

                            if (documentPart != null) {
                                using (StreamWriter tw = new StreamWriter(documentPart.GetStream())) {
                                    xmlDoc.Save(tw);
                                }
                            }
                        }
                    }
                }

                // ToArray runs after the using block, so disposing the Word package has already
                // flushed every part into ms.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Replace all instances of a string with a replacement string.
        /// </summary>
        private static void ReplaceInDocument(WordprocessingDocument wordDocument, XmlDocument documentXml, string oldValue, string newValue, bool matchCase) {
            // Replaces oldValue in the main part, endnotes, footnotes and every header and footer,
            // saving each part after editing. The main part uses the caller's documentXml and the
            // others are loaded fresh. documentXml is a by-value parameter, so reassigning it here
            // leaves the caller's object holding the main part for the next call.
            if (documentXml == null) return;
            var documentParts = new List<OpenXmlPart>();
            documentParts.Add(wordDocument.MainDocumentPart);
            documentParts.Add(wordDocument.MainDocumentPart.EndnotesPart);
            documentParts.Add(wordDocument.MainDocumentPart.FootnotesPart);

            // Make the replacement in all document parts.
            foreach (var documentPart in documentParts) {
                // The endnotes and footnotes parts are null when the document has none.
                if (documentPart == null) continue;

                // Load all document parts except the MainDocumentPart.
                if (documentPart != wordDocument.MainDocumentPart) {
                    documentXml = GetPartXmlDocument(documentPart);
                }

                // Replace text
                ReplaceInXmlPart(documentXml, oldValue, newValue, matchCase);

                // Save updated document parts.
                SavePartToXml(documentPart, documentXml);
            }

            // Update the header parts.
            foreach (var headerPart in wordDocument.MainDocumentPart.HeaderParts) {
                documentXml = GetPartXmlDocument(headerPart);

                // Replace text
                ReplaceInXmlPart(documentXml, oldValue, newValue, matchCase);

                // Save updated document parts.
                SavePartToXml(headerPart, documentXml);
            }

            // Update the footer parts.
            foreach (var footerPart in wordDocument.MainDocumentPart.FooterParts) {
                documentXml = GetPartXmlDocument(footerPart);

                // Replace text
                ReplaceInXmlPart(documentXml, oldValue, newValue, matchCase);

                // Save updated document parts.
                SavePartToXml(footerPart, documentXml);
            }
        }

        /// <summary>
        /// Runs ReplaceInParagraph on every w:p in the part, including paragraphs inside tables.
        /// </summary>
        private static void ReplaceInXmlPart(XmlDocument xmlDocument, string search, string replace, bool matchCase) {
            var nsm = new XmlNamespaceManager(xmlDocument.NameTable);
            nsm.AddNamespace("w", WordNamespace);

            //Find the paragraphs in the document.
            var paragraphs = xmlDocument.SelectNodes("descendant::w:p", nsm);

            if (paragraphs == null) return;
            foreach (var paragraph in paragraphs) {
                var para = paragraph as XmlElement;
                ReplaceInParagraph(para, search, replace, matchCase);
            }
        }

        /// <summary>
        /// Replaces search in one paragraph even when it spans several runs, in three steps. It
        /// splits each direct child run into one run per character or per non-text child,
        /// repeatedly finds and replaces the search string across consecutive single-character
        /// runs, and then merges neighbouring text runs with identical formatting. It finally
        /// repeats this for every paragraph nested under this one.
        /// </summary>
        private static void ReplaceInParagraph(XmlElement paragraph, string search, string replace, bool matchCase) {
            var paraAllText = new StringBuilder();
            var ownerDocument = paragraph.OwnerDocument;
            if (ownerDocument == null) return;
            var nsm = new XmlNamespaceManager(ownerDocument.NameTable);
            nsm.AddNamespace("w", WordNamespace);

            // Find all the Text elements in the paragraph and write their concatenated content
            // to the paraAllText StringBuilder.
            var texts = paragraph.SelectNodes("descendant::w:t", nsm);
            // Text from every w:t below the paragraph is joined so that a placeholder split across
            // runs is still detected before any work is done. When that combined text does not
            // contain search as written, the method returns with the paragraph unchanged.
            if (texts == null) return;
            foreach (XmlNode text in texts) {
                paraAllText.Append(text.InnerText);
            }

            // Exit if we didn't find our search string in the paragraph.
            if (!paraAllText.ToString().Contains(search) || !matchCase && !paraAllText.ToString().ToUpper().Contains(search.ToUpper())) return;

            //--------------------------------------------------------------------------------------------
            // First, get all the Run nodes from the paragraph.
            //--------------------------------------------------------------------------------------------
            var runs = paragraph.SelectNodes("child::w:r", nsm);
            // Only direct child runs are split, so runs inside wrappers such as hyperlinks stay
            // whole and take no part in a match.
            if (runs == null) return;
            //--------------------------------------------------------------------------------------------
            // Next, for each Text node, clone the Run, add Text to this
            // run, and insert the Run into the paragraph.  Also, clone the RunProperties elements and
            // insert into each new Run. Set the value of each Text.
            //--------------------------------------------------------------------------------------------
            foreach (XmlElement run in runs) {
                // Each child of the run is handled on its own: w:rPr is skipped, each w:t is
                // exploded per character, and any other child, such as a tab or a break, becomes
                // its own run.
                var children = run.SelectNodes("child::*", nsm);
                if (children == null || children.Count == 0) {
                    continue;
                }
                // Children are walked last to first, and each new run is inserted right after the
                // original, so the final order matches the original. A run with text 'ab' inserts
                // 'b' and then 'a' after itself, giving run, 'a', 'b'.
                for (int i = children.Count - 1; i >= 0; i--) {
                    if (children[i].Name == "w:rPr") continue;

                    if (children[i].Name == "w:t") {
                        string textString = children[i].InnerText;
                        for (int j = textString.Length - 1; j >= 0; j--) {
                            var newRun = ownerDocument.CreateElement("w:r", WordNamespace);
                            // Each new run gets a deep copy of the original run's properties, so
                            // every character keeps its formatting.
                            var rPr = (XmlElement)(run.SelectSingleNode("child::w:rPr", nsm));
                            if (rPr != null) {
                                var cloneRpr = (XmlElement)rPr.CloneNode(true);
                                newRun.AppendChild(cloneRpr);
                            }

                            var newText = ownerDocument.CreateElement("w:t", WordNamespace);
                            var textNode = ownerDocument.CreateTextNode(textString[j].ToString());
                            newText.AppendChild(textNode);

                            // A lone space gets xml:space='preserve' so that consumers do not trim
                            // the whitespace-only text away.
                            if (textString[j] == ' ') {
                                var spacattr = ownerDocument.CreateAttribute("xml", "space", "http://www.w3.org/XML/1998/namespace");
                                spacattr.Value = "preserve";
                                newText.Attributes.Append(spacattr);
                            }

                            newRun.AppendChild(newText);
                            paragraph.InsertAfter(newRun, run);
                        }
                    }
                    else {
                        var newRun = ownerDocument.CreateElement("w:r", WordNamespace);
                        var rPr = (XmlElement)(run.SelectSingleNode("child::w:rPr", nsm));
                        if (rPr != null) {
                            var cloneRpr = (XmlElement)rPr.CloneNode(true);
                            newRun.AppendChild(cloneRpr);
                        }

                        var cloneChild = (XmlElement)children[i].CloneNode(true);
                        newRun.AppendChild(cloneChild);

                        paragraph.InsertAfter(newRun, run);
                    }
                }
                // The original run is removed once all of its pieces are in place.
                paragraph.RemoveChild(run);
            }

            //-------------------------------------------------------------------------------------------------
            // Third, do the actual search and replace.
            // The search and replace is done by iterating through the entire set of Run nodes, which are
            // children of a single Paragraph.  Within each Run node, we use the inner text of the Text
            // child as the zero-based pointer to the string character being tested.
            // Because each Run is divided into one run per letter character of the original Run, it is not
            // possible that a false match will occur, even if the original search{} is a single letter.
            // Note that a double search{} (aa) can match a false positive search1{abacada}{^} (cad) because
            // the results are run together: abacad[a]a.  A search for aa will incorrectly find the third
            // and sixth A since they are adjacent once the elements are combined.
            // We loop through the total number of runs, matching all possible matches. As a new run is
            // built (to collect the text of the replacement), we add it to the document paragraph.
            // Upon completion of the match, we remove the original search characters (they remain intact
            // if there is not a match).
            // Note: the inner text string is what appears on the screen - the total of all the Text nodes
            // in one Run.
            //-------------------------------------------------------------------------------------------------

            bool hasMatched;
            // Each pass re-reads the child runs, replaces the first match from the left and
            // restarts, because removing runs leaves the old list's positions stale. The loop ends
            // after a pass with no match, so a paragraph holding '[[A]] and [[A]]' takes three
            // passes.
            do {
                hasMatched = false;
                runs = paragraph.SelectNodes("child::w:r", nsm);
                //Search for the value.
                for (var i = 0; i <= runs.Count - search.Length; i++) {
                    //Sweep through the runs looking for a match to the entire search string.
                    //Every time we have a match, we build that section of the paragraph
                    //to contain a single run containing the replacement string.
                    var isMatch = true;
                    var j = 0;
                    while (j < search.Length) {
                        // Run i + j is compared with character j of search; a run with no w:t,
                        // such as a tab run, never matches.
                        var matchRun = (XmlElement)runs[i + j].SelectSingleNode("child::w:t", nsm);
                        if (matchRun != null) {
                            // A character matches on exact equality or, when matchCase is false,
                            // on upper-cased equality.
                            if (matchRun.InnerText != search[j].ToString() && (matchCase || matchRun.InnerText.ToUpper() != search[j].ToString().ToUpper())) {
                                isMatch = false;
                                break;
                            }
                        }
                        else {
                            isMatch = false;
                            break;
                        }
                        j++;
                    }

                    if (isMatch) {
                        //New run for the replacement Text.
                        var rPrElement = (XmlElement)runs[i].SelectSingleNode("descendant::w:rPr", nsm);
                        var createdRun = ownerDocument.CreateElement("w:r", WordNamespace);
                        if (rPrElement != null) {
                            var clonedRpr = (XmlElement)rPrElement.CloneNode(true);
                            createdRun.AppendChild(clonedRpr);
                        }

                        var replacementText = ownerDocument.CreateElement("w:t", WordNamespace);
                        var replacementTextNode = ownerDocument.CreateTextNode(replace);
                        replacementText.AppendChild(replacementTextNode);
                        // replace[0] needs a non-empty replacement, which FillTemplatedDocument
                        // guarantees with at least a single space. Leading or trailing spaces get
                        // xml:space='preserve'.
                        if (replace[0] == ' ' || replace[replace.Length - 1] == ' ') {
                            var spacattr = ownerDocument.CreateAttribute("xml", "space", "http://www.w3.org/XML/1998/namespace");
                            spacattr.Value = "preserve";
                            replacementText.Attributes.Append(spacattr);
                        }
                       

                        createdRun.AppendChild(replacementText);
                        // The new run goes right after the first matched run; all search.Length
                        // matched runs, that first one included, are then removed, leaving the
                        // replacement in their place.
                        paragraph.InsertAfter(createdRun, runs[i]);

                        for (var k = 0; k < search.Length; k++)
                        {
                            paragraph.RemoveChild(runs[i + k]);
                        }

                        hasMatched = true;
                        break;
                    }
                }
            } while (hasMatched);

            // Merge phase: each child element of the paragraph, properties included, gets a group
            // number in firstRun. Consecutive text runs with equal properties share a number, and
            // anything else starts a new group.
            var children2 = paragraph.SelectNodes("child::*", nsm);

            //Ensure that the runs start/end in the correct places.
            var firstRun = new List<int>();
            var counter = 0;
            for (var i = 0; i < children2.Count; i++) {
                // The first child always opens group 0.
                if (i == 0) {
                    firstRun.Add(counter);
                    continue;
                }

                // Two neighbours can join a group only when both are w:r elements that have a w:t
                // child.
                if (children2[i].Name == "w:r" && children2[i - 1].Name == "w:r" &&
                    children2[i].SelectSingleNode("w:t", nsm) != null && children2[i - 1].SelectSingleNode("w:t", nsm) != null) {
                    var rPr1 = (XmlElement)children2[i].SelectSingleNode("w:rPr", nsm);
                    var rPr2 = (XmlElement)children2[i - 1].SelectSingleNode("w:rPr", nsm);

                    // When only one of the two runs has properties, a new group starts.
                    if (rPr1 == null && rPr2 != null || (rPr1 != null && rPr2 == null)) {
                        firstRun.Add(++counter);
                        continue;
                    }

                    // Properties are compared by their inner XML text. When both runs have none,
                    // execution falls through and they join the same group.
                    if (rPr1 != null && rPr1.InnerXml != rPr2.InnerXml) {
                        firstRun.Add(++counter);
                        continue;
                    }

                    firstRun.Add(counter);
                    continue;
                }

                // Any other pair, such as a run following w:pPr, starts a new group. For example,
                // children [pPr, r 'H', r 'i'] with equal properties give firstRun [0, 1, 1].
                firstRun.Add(++counter);
            }

            // Group numbers only rise, so each group covers a contiguous range from IndexOf to
            // LastIndexOf, and single-member groups are left alone. In the example, group 1 spans
            // indices 1 to 2 and becomes one run 'Hi' with the first member's properties.
            for (var i = 0; i <= counter; i++) {
                var firstIndex = firstRun.IndexOf(i);
                var lastIndex = firstRun.LastIndexOf(i);
                if (firstIndex == lastIndex) {
                    continue;
                }

                var stringBuilder = new StringBuilder();
                for (var j = firstIndex; j <= lastIndex; j++) {
                    stringBuilder.Append(children2[j].SelectSingleNode("w:t", nsm).InnerText);
                }

                var newRun = ownerDocument.CreateElement("w:r", WordNamespace);

                var rPrElement = (XmlElement)(children2[firstIndex].SelectSingleNode("child::w:rPr", nsm));
                if (rPrElement != null) {
                    var clonedRpr = (XmlElement)rPrElement.CloneNode(true);
                    newRun.AppendChild(clonedRpr);
                }

                var textElement = ownerDocument.CreateElement("w:t", WordNamespace);
                var textNode = ownerDocument.CreateTextNode(stringBuilder.ToString());
                textElement.AppendChild(textNode);
                if (stringBuilder[0] == ' ' || stringBuilder[stringBuilder.Length - 1] == ' ') {
                    var spacattr = ownerDocument.CreateAttribute("xml", "space", "http://www.w3.org/XML/1998/namespace");
                    spacattr.Value = "preserve";
                    textElement.Attributes.Append(spacattr);
                }
                
                newRun.AppendChild(textElement);
                // The merged run is inserted after the last member, and the members are then
                // removed, so the merged run takes their place.
                paragraph.InsertAfter(newRun, children2[lastIndex]);

                for (var j = firstIndex; j <= lastIndex; j++) {
                    paragraph.RemoveChild(children2[j]);
                }

            }

            //--------------------------------------
            //Search the runs within tables.
            var paragraphs2 = paragraph.SelectNodes("descendant::w:p", nsm);

            // Nested paragraphs get the same treatment recursively; ReplaceInXmlPart lists them
            // too, so they can be visited twice, and the second visit finds nothing left to
            // replace.
            if (paragraphs2 == null) return;
            foreach (XmlElement paragraph2 in paragraphs2) {
                ReplaceInParagraph(paragraph2, search, replace, matchCase);
            }
        }

        /// <summary>
        /// Truncates the part stream and writes the whole XmlDocument, replacing the part's
        /// previous contents.
        /// </summary>
        private static void SavePartToXml(OpenXmlPart part, XmlDocument xmlDoc) {
            // SAVE the file in order to preserve the last change!
            using (var partStream = part.GetStream(FileMode.Create, FileAccess.Write)) {
                using (var partXmlWriter = XmlWriter.Create(partStream)) {
                    xmlDoc.Save(partXmlWriter);
                }
            }
        }

        /// <summary>
        /// Checks the settings, the main body, every header and footer, the endnotes and the
        /// footnotes in that order, and returns true at the first part where XPathExpression
        /// matches anything.
        /// </summary>
        private static bool HasTrackedRevisions(WordprocessingDocument doc) {
            // Check for w:trackRevisions element in DocumentSettingsPart.
            if (doc.MainDocumentPart.DocumentSettingsPart != null && PartHasTrackedRevisions(doc.MainDocumentPart.DocumentSettingsPart)) {
                return true;
            }
            // Check MainDocumentPart.
            if (PartHasTrackedRevisions(doc.MainDocumentPart)) {
                return true;
            }
            // Check HeaderParts.
            if (doc.MainDocumentPart.HeaderParts.Any(PartHasTrackedRevisions)) {
                return true;
            }
            // Check FooterParts.
            if (doc.MainDocumentPart.FooterParts.Any(PartHasTrackedRevisions)) {
                return true;
            }
            // Check EndnotesPart.
            if (doc.MainDocumentPart.EndnotesPart != null && PartHasTrackedRevisions(doc.MainDocumentPart.EndnotesPart)) {
                return true;
            }
            // Check FootnotesPart.
            return doc.MainDocumentPart.FootnotesPart != null && PartHasTrackedRevisions(doc.MainDocumentPart.FootnotesPart);
        }

        /// <summary>
        /// Loads the part fresh and reports whether XPathExpression matches; because
        /// w:trackRevisions is in that expression, a settings part with tracking switched on also
        /// counts.
        /// </summary>
        private static bool PartHasTrackedRevisions(OpenXmlPart part) {
            var partXmlDoc = GetPartXmlDocument(part);

            var nsm = new XmlNamespaceManager(partXmlDoc.NameTable);

            nsm.AddNamespace("w", WordNamespace);

            // Search for elements in the XML document that represent tracked revision.
            var revisionElements = partXmlDoc.SelectNodes(XPathExpression, nsm);
            return revisionElements != null && revisionElements.Count > 0;
        }

        /// <summary>
        /// Parses the part's current stream into a new XmlDocument; each call rereads the part, so
        /// it reflects the latest save made through SavePartToXml.
        /// </summary>
        private static XmlDocument GetPartXmlDocument(OpenXmlPart part) {
            var partXmlDoc = new XmlDocument();

            using (var partStream = part.GetStream()) {
                using (var partXmlReader = XmlReader.Create(partStream)) {
                    partXmlDoc.Load(partXmlReader);
                }
            }

            return partXmlDoc;
        }
        #endregion
    }
}
