/*
 * Produces contract, service-call and product report data for screens and as Excel workbooks. Each
 * screen method passes its query straight to the contract service, the service-call service or the
 * contract repository. Each export method reuses that same retrieval, describes its columns as
 * header, selector and optional format, and hands rows and columns to BuildFile. BuildFile gets
 * the workbook bytes from the exporter and names the file with the business clock. Service-call
 * timestamps are turned from UTC into business time before they reach a column.
 */
using Application.DTOs;
using Core.Interfaces;
using Core.Models;
using Core.ValueObjects;

namespace Application.Services;

/// <summary>
/// Builds hierarchical reports on top of the existing pagination, filtering,
/// sorting and permission infrastructure. Screen tables delegate to the
/// exact paged query methods below, so screen output and Excel output always
/// share one data source and cannot drift apart.
/// </summary>
public class ReportService : IReportService
{
    /// <summary>
    /// Date-only pattern with an abbreviated month name, so it renders according to the current
    /// culture's month names.
    /// </summary>
    private const string DateFormat = "dd-MMM-yyyy";
    /// <summary>
    /// Uses hh with tt, a 12-hour clock with an AM/PM designator, so 14:05 renders as 02:05 PM.
    /// </summary>
    private const string DateTimeFormat = "dd-MMM-yyyy hh:mm tt";
    /// <summary>
    /// Thousands separator and exactly two decimals, so 1234.5 is written as 1,234.50.
    /// </summary>
    private const string AmountFormat = "#,##0.00";

    /// <summary>
    /// The contract and service-call services feed both screen and export paths; the repository is
    /// used only for the product aggregate.
    /// </summary>
    private readonly IContractService _contractService;
    private readonly IServiceService _serviceService;
    private readonly IContractRepository _contractRepository;
    private readonly IExcelExporter _excelExporter;

    public ReportService(IContractService contractService,
        IServiceService serviceService,
        IContractRepository contractRepository,
        IExcelExporter excelExporter)
    {
        _contractService = contractService;
        _serviceService = serviceService;
        _contractRepository = contractRepository;
        _excelExporter = excelExporter;
    }

    /// <summary>All contracts in scope with optional filters, paginated.</summary>
    public Task<PagedResultDto<ContractDto>> GetContractReportAsync(ContractQuery query)
        => _contractService.GetPagedAsync(query);

    /// <summary>Full filtered Contract Report dataset as a fully formatted workbook.</summary>
    public async Task<ExcelFileDto> ExportContractReportAsync(ContractQuery query)
    {
        // These two assignments change the caller's query object, so any caller reusing it
        // afterwards sees page 1 and size -1 rather than its own paging values.
        query.PageNumber = 1;
        query.PageSize = -1;
        // Goes through the same GetPagedAsync as GetContractReportAsync, so the export applies the
        // same filters and sorting as the screen.
        var page = await _contractService.GetPagedAsync(query);

        // Each entry pairs a header with a selector; only the date and amount columns carry a
        // format string for the exporter.
        var columns = new List<ExcelColumn<ContractDto>>
        {
            new("Contract No", x => x.ContractNo),
            new("Customer", x => x.CustomerName),
            new("Product / Service Item", x => x.ProductServiceItemName),
            new("SR./Tag/Machine No", x => x.SerialNo),
            new("Contract Type", x => x.ContractTypeName),
            new("Period Span", x => x.PeriodSpanName),
            new("Start Date", x => x.StartDate, DateFormat),
            new("End Date", x => x.EndDate, DateFormat),
            new("Status", x => x.Status),
            new("Days To Expire", x => x.DaysToExpire),
            new("Quantity", x => x.Quantity),
            new("Price", x => x.Price, AmountFormat),
            new("Remaining Payment", x => x.RemainingPayment, AmountFormat),
            new("Payment Note", x => x.PaymentNote),
            new("Contact Person", x => x.ContactPerson),
            new("Contact Number", x => x.ContactNumber),
            new("Email", x => x.Email),
            new("Area", x => x.AreaName),
            new("Address", x => x.Address),
            new("Services", x => x.ServiceCount),
            new("Description", x => x.Description),
            new("Notes", x => x.Notes)
        };

        // The title is used both as the workbook title and as the base of the file name.
        return BuildFile("Contract Report", page.Items, columns);
    }

    /// <summary>Service calls in scope, filtered, paginated, each with their contract summary.</summary>
    public Task<PagedResultDto<ServiceDto>> GetServiceReportAsync(ServiceQuery query)
        => _serviceService.GetPagedAsync(query);

    /// <summary>Full filtered Service Report dataset as a fully formatted workbook.</summary>
    public async Task<ExcelFileDto> ExportServiceReportAsync(ServiceQuery query)
    {
        // Same paging override as the contract export, with the same side effect on the caller's
        // query.
        query.PageNumber = 1;
        query.PageSize = -1;
        var page = await _serviceService.GetPagedAsync(query);

        // Created, Site Check-in and Close Date Time pass through ToBusiness, while Planned Date
        // is written as stored; Total Call Time is pre-rendered as text rather than given a
        // format.
        var columns = new List<ExcelColumn<ServiceDto>>
        {
            new("Service No", x => x.ServiceNo),
            new("Created", x => ToBusiness(x.CreatedDate), DateTimeFormat),
            new("Customer", x => x.CustomerName),
            new("Contract No", x => x.ContractNo),
            new("Product / Service Item", x => x.ProductServiceItemName),
            new("Service Type", x => x.ServiceTypeName),
            new("Issue Type", x => x.IssueTypeName),
            new("Reported Issue", x => x.ReportedIssue),
            new("Status", x => x.StatusName),
            new("Technician", x => x.TechnicianName),
            new("Planned Date", x => x.PlannedDate, DateFormat),
            new("Visit Time Slot", x => x.VisitTimeSlot),
            new("Site Check-in", x => ToBusiness(x.CheckInDateTime), DateTimeFormat),
            new("Close Date Time", x => ToBusiness(x.CloseDateTime), DateTimeFormat),
            new("Total Call Time", x => FormatMinutes(x.TotalCallMinutes)),
            new("Service Charge", x => x.ServiceCharge, AmountFormat),
            new("Team Specified Issue", x => x.TeamSpecifiedIssue),
            new("Final Resolution", x => x.FinalResolution),
            new("Repair / Replacement / Utilized", x => x.RepairReplacementUtilized),
            new("Contact Person", x => x.ContactPerson),
            new("Contact Number", x => x.ContactNumber),
            new("Area", x => x.AreaName),
            new("Address", x => x.Address)
        };

        // Title contains spaces that BuildFile turns into underscores in the file name.
        return BuildFile("Service Call Report", page.Items, columns);
    }

    /// <summary>Product Report across every product/service item in scope.</summary>
    public Task<IReadOnlyList<ProductReportRow>> GetProductReportAsync(DateTime? from, DateTime? to)
        => _contractRepository.GetProductReportAsync(from?.Date, to?.Date, BusinessTime.Today);

    /// <summary>Full Product Report as a fully formatted workbook.</summary>
    public async Task<ExcelFileDto> ExportProductReportAsync(DateTime? from, DateTime? to)
    {
        // Calls the screen method instead of the repository directly, so both paths share the same
        // date truncation and business-time today.
        var rows = await GetProductReportAsync(from, to);

        // Product rows are aggregates, so every numeric column except the three money columns is
        // written without a format.
        var columns = new List<ExcelColumn<ProductReportRow>>
        {
            new("Product / Service Item", x => x.ProductName),
            new("Total Contracts", x => x.TotalContracts),
            new("Active Contracts", x => x.ActiveContracts),
            new("Expired Contracts", x => x.ExpiredContracts),
            new("Total Quantity", x => x.TotalQuantity),
            new("Contract Value", x => x.ContractValue, AmountFormat),
            new("Remaining Payment", x => x.RemainingPayment, AmountFormat),
            new("Total Services", x => x.TotalServices),
            new("Open Services", x => x.OpenServices),
            new("Closed Services", x => x.ClosedServices),
            new("Service Charges", x => x.ServiceCharges, AmountFormat)
        };

        // Unlike the paged exports, no paging values are involved here; all rows returned by the
        // repository are written.
        return BuildFile("Product Report", rows, columns);
    }

    /// <summary>
    /// The file name is built from the title with spaces replaced by underscores, followed by
    /// BusinessTime.Now in yyyyMMdd_HHmm (24-hour) form, so "Product Report" becomes
    /// Product_Report_ plus that stamp plus .xlsx.
    /// </summary>
    private ExcelFileDto BuildFile<T>(string title, IEnumerable<T> rows, IReadOnlyList<ExcelColumn<T>> columns)
        => new()
        {
            Content = _excelExporter.Export(title, rows, columns),
            FileName = $"{title.Replace(' ', '_')}_{BusinessTime.Now:yyyyMMdd_HHmm}.xlsx"
        };

    /// <summary>Service call timestamps are persisted in UTC; reports show business time.</summary>
    private static DateTime? ToBusiness(DateTime? utc)
        => utc == null ? null : BusinessTime.ToBusinessTime(utc.Value);

    /// <summary>
    /// Splits minutes with integer division and remainder and pads minutes to two digits: 135 gives
    /// "2h 15m", 5 gives "0h 05m", and null stays null.
    /// </summary>
    private static string? FormatMinutes(int? minutes)
        => minutes == null ? null : $"{minutes.Value / 60}h {minutes.Value % 60:00}m";
}
