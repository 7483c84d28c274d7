using System.ComponentModel.DataAnnotations;

namespace Application.DTOs;

/// <summary>
/// Trimmed-down payload the assigned technician can edit on a service.
/// </summary>
public class TechnicianServiceUpdateDto
{
    /// <summary>
    /// Status changes and closing go through ChangeStatusAsync and CloseAsync, not this payload.
    /// </summary>
    [MaxLength(2000)]
    public string? TeamSpecifiedIssue { get; set; }
    [MaxLength(2000)]
    public string? FinalResolution { get; set; }
    [MaxLength(2000)]
    public string? RepairReplacementUtilized { get; set; }
    public Dictionary<string, object?>? CustomFields { get; set; }
}
