using Core.Models;

namespace Application.DTOs;

/// <summary>
/// Summary counts and a status breakdown for the signed-in technician's own services.
/// </summary>
public class TechnicianDashboardDto
{
    public int Assigned { get; set; }
    public int InProgress { get; set; }
    public int PlannedToday { get; set; }
    public int ClosedThisMonth { get; set; }
    /// <summary>
    /// Starts as an empty array rather than null, so an unset breakdown still enumerates.
    /// </summary>
    public IReadOnlyList<StatusCount> ServicesByStatus { get; set; } = Array.Empty<StatusCount>();
}
