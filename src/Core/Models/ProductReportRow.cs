namespace Core.Models;

/// <summary>Aggregate figures for one product/service item across all of its contracts.</summary>
public class ProductReportRow
{
    /// <summary>Null for contracts and services that have no product linked (the "unspecified" bucket).</summary>
    public int? ProductServiceItemId { get; set; }

    public string ProductName { get; set; } = string.Empty;

    // Contracts
    public int TotalContracts { get; set; }
    public int ActiveContracts { get; set; }
    public int ExpiredContracts { get; set; }
    /// <summary>
    /// Sum of contract quantities, so it can exceed TotalContracts when a contract covers several
    /// units.
    /// </summary>
    public int TotalQuantity { get; set; }
    public decimal ContractValue { get; set; }
    public decimal RemainingPayment { get; set; }

    // Services
    public int TotalServices { get; set; }
    public int OpenServices { get; set; }
    public int ClosedServices { get; set; }
    /// <summary>
    /// Money totals are decimal, so sums keep exact cents.
    /// </summary>
    public decimal ServiceCharges { get; set; }
}
