namespace Core.Entities;

/// <summary>A service status; ids 1..4 are the system lifecycle statuses (ServiceStatusIds).</summary>
public class M_ServiceStatus
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? ColorCode { get; set; }
    /// <summary>
    /// Controls whether technicians may choose this status in the portal.
    /// </summary>
    public bool ShowTechnician { get; set; }
    /// <summary>
    /// An inactive status cannot be newly chosen, but a service already in it can keep it.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public int SortOrder { get; set; }
    public bool IsSystem { get; set; }
}
