/*
 * Carries the admin dashboard's figures in one object: customer total, contract bucket counts and
 * outstanding payment, service counters, per-status service counts, and short lists of recent
 * services and expiring contracts.
 */
using Core.Models;

namespace Application.DTOs;

public class AdminDashboardDto
{
    public int TotalCustomers { get; set; }
    public ContractSummaryDto Contracts { get; set; } = new();
    public int OpenServices { get; set; }
    public int UnassignedServices { get; set; }
    public int PlannedToday { get; set; }
    public int ClosedThisMonth { get; set; }
    public IReadOnlyList<StatusCount> ServicesByStatus { get; set; } = Array.Empty<StatusCount>();
    public IEnumerable<ServiceDto> RecentServices { get; set; } = Array.Empty<ServiceDto>();
    public IEnumerable<ContractDto> ExpiringContracts { get; set; } = Array.Empty<ContractDto>();
}
