/*
 * Data access for contracts: paging, reads, writes, serial-number and usage checks, and counts,
 * summaries and reports.
 */
using Core.Entities;
using Core.Models;

namespace Core.Interfaces;

public interface IContractRepository
{
    /// <summary>
    /// The current date comes from the caller rather than being read inside, so expiry status uses
    /// the caller's date, such as BusinessTime.Today.
    /// </summary>
    Task<PagedList<Contract>> GetPagedAsync(ContractQuery query, DateTime today);
    Task<Contract?> GetByIdAsync(int id, bool tracking = false);
    Task<IReadOnlyList<Contract>> GetByCustomerAsync(int customerId);
    Task AddAsync(Contract entity);
    Task UpdateAsync(Contract entity);
    Task DeleteAsync(Contract entity);

    /// <summary>
    /// excludeId lets an edit skip its own row.
    /// </summary>
    Task<bool> SerialNoExistsAsync(string serialNo, int? excludeId = null);
    Task<bool> HasServicesAsync(int id);

    /// <summary>
    /// Keyed by contract id.
    /// </summary>
    Task<IReadOnlyDictionary<int, int>> GetServiceCountsAsync(IEnumerable<int> contractIds);

    /// <summary>Statuses are Active / Expired / Expiring Soon.</summary>
    Task<(int Active, int Expiring, int Expired, int Upcoming, decimal RemainingPayment)> GetSummaryAsync(DateTime today);

    /// <summary>Aggregates over the period - contracts by product, plus service counts.</summary>
    Task<IReadOnlyList<ProductReportRow>> GetProductReportAsync(DateTime? from, DateTime? to, DateTime today);
}
