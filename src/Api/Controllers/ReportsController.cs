/*
 * Admin-only report endpoints, each offered both as JSON and as a spreadsheet download built by
 * the report service. The contract and service reports bind their filters from the query string,
 * and the product report takes an optional from/to date range. Each export action awaits the
 * generated file and returns it through Xlsx.
 */
using Application.DTOs;
using Application.Services;
using Core.Models;
using Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[ApiController]
[Route("api/reports")]
[Authorize(Roles = Roles.Admin)]
public class ReportsController(IReportService reports) : ControllerBase
{
    /// <summary>
    /// The standard MIME type for Office Open XML workbooks, sent with every export.
    /// </summary>
    private const string XlsxType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

    [HttpGet("contracts")]
    public Task<PagedResultDto<ContractDto>> Contracts([FromQuery] ContractQuery query) => reports.GetContractReportAsync(query);

    [HttpGet("contracts/export")]
    public async Task<IActionResult> ExportContracts([FromQuery] ContractQuery query) =>
        Xlsx(await reports.ExportContractReportAsync(query));

    [HttpGet("services")]
    public Task<PagedResultDto<ServiceDto>> Services([FromQuery] ServiceQuery query) => reports.GetServiceReportAsync(query);

    [HttpGet("services/export")]
    public async Task<IActionResult> ExportServices([FromQuery] ServiceQuery query) =>
        Xlsx(await reports.ExportServiceReportAsync(query));

    [HttpGet("products")]
    public Task<IReadOnlyList<ProductReportRow>> Products(DateTime? from, DateTime? to) => reports.GetProductReportAsync(from, to);

    [HttpGet("products/export")]
    public async Task<IActionResult> ExportProducts(DateTime? from, DateTime? to) =>
        Xlsx(await reports.ExportProductReportAsync(from, to));

    /// <summary>
    /// Giving a file name makes the response an attachment download under that name.
    /// </summary>
    private FileContentResult Xlsx(ExcelFileDto file) => File(file.Content, XlsxType, file.FileName);
}
