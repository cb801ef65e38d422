/*
 * Tests library helpers one call at a time: the Excel and tab-separated product readers, the error
 * logger, the logger and number-box controls, property copying, the binary PLU writer and the
 * Utils fallbacks. WriteSheet builds a one-sheet .xlsx in the temp folder and stores every cell as
 * a string, so each reader test controls the exact cell text. AnswerMessageBoxes runs a call while
 * a WinForms timer closes the message boxes it raises and collects their texts. This lets the
 * tests that expect a failure shown in a box finish without anyone clicking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BrivoRia.Class;
using BrivoRia.DB.Classes;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ProductImport;
using Selvaren.CMP;
using Selvaren.Model;
using Selvaren.Net;
using Xunit;

namespace BrivoRia.Tests
{
    public class LibraryCallTests
    {
        /// <summary>
        /// Row r becomes spreadsheet row r+1 and column c becomes letter 'A'+c, so only columns A
        /// to Z can be addressed. A null cell gets no CellValue, while an empty string gets an
        /// empty one. The package is saved when the using block disposes it, before the path is
        /// returned.
        /// </summary>
        static string WriteSheet(params string[][] rows)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var workbook = document.AddWorkbookPart();
                workbook.Workbook = new Workbook();
                var sheetPart = workbook.AddNewPart<WorksheetPart>();
                var data = new SheetData();
                for (int r = 0; r < rows.Length; r++)
                {
                    var row = new Row();
                    for (int c = 0; c < rows[r].Length; c++)
                        row.Append(new Cell { CellReference = (char)('A' + c) + (r + 1).ToString(), DataType = CellValues.String, CellValue = rows[r][c] == null ? null : new CellValue(rows[r][c]) });
                    data.Append(row);
                }
                sheetPart.Worksheet = new Worksheet(data);
                // The Sheets entry ties the worksheet part to the workbook as Sheet1; without it
                // the workbook lists no sheet to read.
                workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheetPart), SheetId = 1, Name = "Sheet1" }));
            }
            return path;
        }

        [Fact]
        public void ReadPluFromExcelFile_MapsColumnsAndUnitsAndLeavesTheListOnAMissingColumn()
        {
            string[] header = "A,B,C,D,E,F,G,H,I,J,K".Split(',');
            // The unit column K reads PIECE, NET_WEIGHT and BOX, and the expected unit bytes Q, W
            // and A show how each maps. Column J is empty, yet attrib is expected as 'N'.
            string path = WriteSheet(header,
                new[] { "1", "10", "tea", "123", "500", "0", null, "5", "", "", "PIECE" },
                new[] { "2", "11", "rice", "124", "600", "0", "", "5", "", "", "NET_WEIGHT" },
                new[] { "3", "12", "salt", "125", "700", "0", "", "5", "", "", "BOX" });
            var list = new List<netPLU>();
            Assert.True(OpenXmlExcel.ReadPluFromExcelFile(list, path));
            Assert.Equal(new[] { 1, 2, 3 }, list.Select(p => p.memory));
            Assert.Equal(new[] { (byte)'Q', (byte)'W', (byte)'A' }, list.Select(p => p.unit));
            Assert.Equal("tea", list[0].name);
            Assert.Equal(500, list[0].price);
            Assert.Equal((byte)'N', list[0].attrib);

            // Only columns A to J, so column K is missing.
            string narrow = WriteSheet(header.Take(10).ToArray(), new[] { "1", "10", "tea", "123", "500", "0", "", "5", "", "" });
            // The layout is fixed (RenameColumns): a missing column throws before the list is touched.
            Assert.Throws<NullReferenceException>(() => OpenXmlExcel.ReadPluFromExcelFile(list, narrow));
            // The list still holds the three products from the first read, so the failing call
            // added nothing.
            Assert.Equal(3, list.Count);
        }

        [Fact]
        public void ExcelReader_GivesNullForAnotherExtension()
        {
            Assert.Null(ExcelReader.ReadExcel("products.csv"));
        }

        [Fact]
        public void ErrorLogger_WritesTheHeaderOnlyIntoANewFile()
        {
            string ip = "10.9." + Environment.TickCount % 200 + ".7";
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "CMP_" + ip.Replace('.', '_') + ".txt");
            // Removing the file first makes the first Log call create it.
            File.Delete(path);
            ErrorLogger.Log(ip, "HEADER", "first");
            ErrorLogger.Log(ip, "HEADER", "second");
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            // The header is written only once, when the file is created, and each message line
            // starts with its text in square brackets.
            Assert.Equal(1, lines.Count(l => l == "HEADER"));
            Assert.StartsWith("[first] ", lines.First(l => l.StartsWith("[")));
            Assert.StartsWith("[second] ", lines.Last());
        }

        /// <summary>
        /// These subclasses reach the protected OnKeyPress, so a key can be sent without a window;
        /// a Handled value of true means the box refused the character.
        /// </summary>
        class KeyBox : NumberTextBox { public bool Press(char c) { var e = new KeyPressEventArgs(c); OnKeyPress(e); return e.Handled; } }
        class KeyNumber : TextBoxNumber { public bool Press(char c) { var e = new KeyPressEventArgs(c); OnKeyPress(e); return e.Handled; } }

        [Fact]
        public void Controls_LoggerPutsTheNewestOnTopAndNumberBoxesTakeDigitsOnly()
        {
            var logger = new Logger();
            logger.Log("one");
            logger.Log("two");
            // The entry logged last sits at index 0.
            Assert.Equal("two", logger.Items[0]);
            logger.Clear();
            Assert.Empty(logger.Items);

            var box = new KeyBox();
            Assert.False(box.Press('5'));
            Assert.False(box.Press('\b'));
            // A letter is refused while digits and backspace pass; the box still reads 0, both as
            // a number and as text.
            Assert.True(box.Press('a'));
            Assert.Equal(0, box.NumberValue);
            Assert.Equal("0", box.Text);

            var number = new KeyNumber();
            Assert.False(number.Press('7'));
            // TextBoxNumber refuses a minus sign as well.
            Assert.True(number.Press('-'));
        }

        class Source { public int Id { get; set; } public string Name { get; set; } public int Extra { get; set; } }
        /// <summary>
        /// name differs from Name only by case, so its staying null shows the copy matches names
        /// exactly; Source.Extra has no match and is not copied.
        /// </summary>
        class Target { public int Id { get; set; } public string Name { get; set; } public string name { get; set; } }

        [Fact]
        public void DataCopier_CopiesSameNamedProperties()
        {
            var target = new Target();
            DataCopier.CopyTo(new Source { Id = 4, Name = "x", Extra = 9 }, target);
            Assert.Equal(4, target.Id);
            Assert.Equal("x", target.Name);
            Assert.Null(target.name);
        }

        [Fact]
        public void ReadProductFile_ReadsTabSeparatedRowsInCodePage1256()
        {
            Encoding arabic = Encoding.GetEncoding(1256);
            string path = Path.GetTempFileName();
            // The first line is a header that is skipped. The data line has eleven tab-separated
            // fields written in code page 1256, so the name only reads back equal if the reader
            // decodes with the same code page.
            File.WriteAllLines(path, new[] { "header", "1\t10\tشاي\t123\t500\t400\t9\t20\t1\tx\tunit" }, arabic);
            List<netPLU> products = ProductReader.ReadProductFile(path);
            Assert.Single(products);
            Assert.Equal("شاي", products[0].name);
            Assert.Equal(400, products[0].purchase_price);
            // The eleventh field holds the text unit and the tenth holds x, which are expected to
            // give unit 'A' and attrib 'N'.
            Assert.Equal((byte)'A', products[0].unit);
            Assert.Equal((byte)'N', products[0].attrib);
        }

        /// <summary>
        /// Runs the call and closes each message box it shows, returning the boxes' texts.
        /// </summary>
        internal static List<string> AnswerMessageBoxes(Action call)
        {
            var texts = new List<string>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // The timer only ticks while this thread pumps messages, which a modal message box
                // does. On each tick it looks for open forms whose type name contains MessageBox,
                // records their text and closes them, which lets the call return.
                timer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                    {
                        // Mono's message box draws its text and keeps it in a field.
                        texts.Add(box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(box) as string);
                        box.Close();
                    }
                };
                timer.Start();
                // The timer is disposed as soon as the call returns, so no box raised later is
                // answered.
                call();
            }
            return texts;
        }

        [Fact]
        public void ReadProductFile_FailsWholeOnABadRowWithItsMessage()
        {
            string path = Path.GetTempFileName();
            // The third line has two fields, short of a full row.
            File.WriteAllLines(path, new[] { "header", "1\t10\ttea\t123\t500\t400\t9\t20\t1\tx\tunit", "2\tbad" });
            List<netPLU> products = new List<netPLU>();
            var boxes = AnswerMessageBoxes(() => products = ProductReader.ReadProductFile(path));
            // One bad row turns the whole result into null rather than a partial list, and exactly
            // one box is expected to report it.
            Assert.Null(products);
            Assert.Single(boxes);
        }

        [Fact]
        public void PluWriterWriteBinary_StopsAtTheHiddenDialogFilter()
        {
            // The dialog's file name and filter are hidden strings; the placeholder filter is not
            // a valid filter, so the call reports it in a message box and fails.
            CommandResult result = CommandResult.None;
            var boxes = AnswerMessageBoxes(() => result = PLUWriter.WriteBinary(new List<netPLU> { netPLU.BlankPLU(1) }));
            Assert.Equal(CommandResult.Failed, result);
            Assert.Single(boxes);
        }

        [Fact]
        public void Utils_FallBackToTheirDefaults()
        {
            Assert.Equal(12, Utils.GetInt("12"));
            // 3000000000 is past int's maximum, so the default -1 comes back.
            Assert.Equal(-1, Utils.GetInt("3000000000", -1));
            // The surrounding spaces are trimmed.
            Assert.Equal("a", Utils.GetString(" a "));
            Assert.Equal("d", Utils.GetString(null, "d"));
            // 300 is over a byte's 255, so GetByte falls back to 7.
            Assert.Equal(7, Utils.GetByte(300, 7));
        }
    }
}
