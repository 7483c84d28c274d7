using Application.DTOs;
using Core.Models;

namespace Application.Services;

/// <summary>
/// Backs the Reports page tabs: Contracts, Services and Products, each with
/// an Excel export.
/// </summary>
public interface IReportService
{
    /// <summary>Contracts for the Report-Contract tab.</summary>
    Task<PagedResultDto<ContractDto>> GetContractReportAsync(ContractQuery query);

    /// <summary>
    /// Takes the same ContractQuery as GetContractReportAsync, so the file reflects the same
    /// filters.
    /// </summary>
    Task<ExcelFileDto> ExportContractReportAsync(ContractQuery query);

    /// <summary>Services for the Report-Service tab.</summary>
    Task<PagedResultDto<ServiceDto>> GetServiceReportAsync(ServiceQuery query);

    /// <summary>
    /// Mirrors GetServiceReportAsync's ServiceQuery filters.
    /// </summary>
    Task<ExcelFileDto> ExportServiceReportAsync(ServiceQuery query);

    /// <summary>
    /// Product-wise rollup for the Report-Products tab.
    /// </summary>
    Task<IReadOnlyList<ProductReportRow>> GetProductReportAsync(DateTime? from, DateTime? to);

    Task<ExcelFileDto> ExportProductReportAsync(DateTime? from, DateTime? to);
}
