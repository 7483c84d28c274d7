/*
 * Query objects for list screens: PagedQuery carries page, size, search text and sort, and each
 * subclass adds filters for customers, contracts or services. Call Normalize before using the
 * paging values, so that out-of-range input is clamped.
 */
namespace Core.Models;

/// <summary>Common paging/sorting/search input for list screens.</summary>
public class PagedQuery
{
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 25;
    public string? Search { get; set; }
    public string? SortField { get; set; }
    public string? SortDirection { get; set; }

    /// <summary>
    /// True only for "desc" in any letter case; null or any other text sorts ascending.
    /// </summary>
    public bool IsDescending => string.Equals(SortDirection, "desc", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Clamps the paging values in place. Examples: PageNumber 0 becomes 1; PageSize 0 or -5
    /// becomes defaultPageSize (25); PageSize -1 passes both checks and stays -1; PageSize 1000
    /// becomes 500.
    /// </summary>
    public void Normalize(int defaultPageSize = 25)
    {
        if (PageNumber <= 0) PageNumber = 1;
        if (PageSize <= 0 && PageSize != -1) PageSize = defaultPageSize; // -1 = every row (exports)
        // Runs after the default step, so a defaultPageSize above 500 is also cut back to 500.
        if (PageSize > 500) PageSize = 500; // guard against unbounded page sizes
    }
}

public class CustomerQuery : PagedQuery
{
    public int? AreaId { get; set; }
    public bool? IsActive { get; set; }
}

public class ContractQuery : PagedQuery
{
    public int? CustomerId { get; set; }
    public int? ContractTypeId { get; set; }
    public int? PeriodSpanId { get; set; }
    public int? ProductServiceItemId { get; set; }
    public int? AreaId { get; set; }
    public string? Status { get; set; }          // Active | Expired | Expiring Soon
    public DateTime? StartFrom { get; set; }
    public DateTime? StartTo { get; set; }
    public DateTime? EndFrom { get; set; }
    public DateTime? EndTo { get; set; }
    public bool? HasRemainingPayment { get; set; }
}

public class ServiceQuery : PagedQuery
{
    public int? CustomerId { get; set; }
    public int? ContractId { get; set; }
    /// <summary>
    /// An exact status id, as against the group shortcut below.
    /// </summary>
    public int? StatusId { get; set; }
    /// <summary>A grouping shortcut over status ids.</summary>
    public string? StatusGroup { get; set; }
    public int? ServiceTypeId { get; set; }
    public int? IssueTypeId { get; set; }
    public int? ProductServiceItemId { get; set; }
    public int? AreaId { get; set; }
    public string? TechnicianId { get; set; }
    /// <summary>
    /// A filter on services with no technician assigned.
    /// </summary>
    public bool? Unassigned { get; set; }

    // All date bounds are business (tenant-local) calendar dates.
    public DateTime? CreatedFrom { get; set; }
    public DateTime? CreatedTo { get; set; }
    public DateTime? PlannedFrom { get; set; }
    public DateTime? PlannedTo { get; set; }
}
