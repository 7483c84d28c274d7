/*
 * Turns any sequence of items into a single .xlsx worksheet. Each ExcelColumn supplies a header, a
 * value selector and an optional number format, applied in list order.
 */
using Application.Services;
using ClosedXML.Excel;

namespace Infrastructure.Services;

/// <summary>One-sheet .xlsx workbooks with ClosedXML: a bold header row, then a row per item.</summary>
public class ExcelExporter : IExcelExporter
{
    public byte[] Export<T>(string sheetName, IEnumerable<T> rows, IReadOnlyList<ExcelColumn<T>> columns)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add(sheetName);

        // Worksheet cells are 1-based, so list column c lands in sheet column c + 1.
        for (var c = 0; c < columns.Count; c++)
            sheet.Cell(1, c + 1).Value = columns[c].Header;
        sheet.Row(1).Style.Font.Bold = true;

        // Data starts under the header, so an empty rows sequence gives a sheet with only the
        // header row.
        var r = 2;
        foreach (var row in rows)
        {
            for (var c = 0; c < columns.Count; c++)
            {
                var cell = sheet.Cell(r, c + 1);
                cell.Value = XLCellValue.FromObject(columns[c].Value(row));
                // A number format is set per cell, and only when the column defines one.
                if (columns[c].Format is { } format)
                    cell.Style.NumberFormat.Format = format;
            }
            r++;
        }

        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        // ToArray copies the buffer, so the stream can be disposed once the method returns.
        return stream.ToArray();
    }
}
