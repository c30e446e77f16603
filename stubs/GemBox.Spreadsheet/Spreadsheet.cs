// Stand-in for GemBox.Spreadsheet, written from PelvoNo's calls: a workbook of named worksheets
// whose cells (counted from 0) take values, saved as an .xlsx file. The work is done by EPPlus.
using System.IO;
using OfficeOpenXml;

namespace GemBox.Spreadsheet
{
	public class ExcelFile
	{
		readonly ExcelPackage _Package = new ExcelPackage();

		public ExcelFile()
		{
			Worksheets = new ExcelWorksheetCollection(_Package.Workbook);
		}

		public ExcelWorksheetCollection Worksheets { get; }

		public void Save(string fileName)
		{
			_Package.SaveAs(new FileInfo(fileName));
		}
	}

	public class ExcelWorksheetCollection
	{
		readonly ExcelWorkbook _Workbook;

		internal ExcelWorksheetCollection(ExcelWorkbook workbook)
		{
			_Workbook = workbook;
		}

		public ExcelWorksheet Add(string name)
		{
			return new ExcelWorksheet(_Workbook.Worksheets.Add(name));
		}
	}

	public class ExcelWorksheet
	{
		internal ExcelWorksheet(OfficeOpenXml.ExcelWorksheet sheet)
		{
			Cells = new CellRange(sheet);
		}

		public CellRange Cells { get; }
	}

	public class CellRange
	{
		readonly OfficeOpenXml.ExcelWorksheet _Sheet;

		internal CellRange(OfficeOpenXml.ExcelWorksheet sheet)
		{
			_Sheet = sheet;
		}

		public ExcelCell this[int row, int column] => new ExcelCell(_Sheet.Cells[row + 1, column + 1]);
	}

	public class ExcelCell
	{
		readonly ExcelRange _Cell;

		internal ExcelCell(ExcelRange cell)
		{
			_Cell = cell;
		}

		public object Value
		{
			get { return _Cell.Value; }
			set { _Cell.Value = value; }
		}
	}
}
