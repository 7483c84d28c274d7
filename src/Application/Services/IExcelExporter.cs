using System.Security.Claims;
using Application.DTOs;

namespace Application.Services;

/// <summary>
/// Excel workbook builder for the Reports module.
/// </summary>
public interface IExcelExporter
{
    /// <summary>
    /// Builds a one-sheet .xlsx workbook from <paramref name="rows"/>, using
    /// <paramref name="columns"/> for the header row and to project each item into
    /// cell values.
    /// </summary>
    byte[] Export<T>(string sheetName, IEnumerable<T> rows, IReadOnlyList<ExcelColumn<T>> columns);
}
