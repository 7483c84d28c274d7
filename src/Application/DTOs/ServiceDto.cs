/*
 * Data shape for one service call. It carries the ids that get saved and, next to each one, a
 * display name with no validation attributes. It also holds notes, visit timestamps, custom field
 * values and audit fields. The lookup ids that must be chosen are ints with a minimum of 1, so a
 * default 0 fails validation with the given message.
 */
using System.ComponentModel.DataAnnotations;

namespace Application.DTOs;

public class ServiceDto
{
    public int Id { get; set; }
    /// <summary>
    /// ServiceNo has no validation attribute, and null! only silences nullable warnings, so it can
    /// still be null when not set.
    /// </summary>
    public string ServiceNo { get; set; } = null!;

    [Range(1, int.MaxValue, ErrorMessage = "Customer is required.")]
    public int CustomerId { get; set; }
    public string? CustomerName { get; set; }

    public int? ContractId { get; set; }            // optional link to the customer's AMC
    public string? ContractNo { get; set; }          // populated from Contract for display/edit

    [MaxLength(150)]
    public string? ContactPerson { get; set; }
    [MaxLength(30)]
    public string? ContactNumber { get; set; }
    [MaxLength(30)]
    public string? AltContactNumber { get; set; }

    public int? ProductServiceItemId { get; set; }
    public string? ProductServiceItemName { get; set; }

    [Range(1, int.MaxValue, ErrorMessage = "Service Type is required.")]
    public int ServiceTypeId { get; set; }
    public string? ServiceTypeName { get; set; }

    [Range(1, int.MaxValue, ErrorMessage = "Issue Type is required.")]
    public int IssueTypeId { get; set; }
    public string? IssueTypeName { get; set; }

    [MaxLength(2000)]
    public string? ReportedIssue { get; set; }
    /// <summary>
    /// Non-negative and nullable; RangeAttribute compares the decimal against these double bounds,
    /// with an upper limit of 999999999999.
    /// </summary>
    [Range(0, 999999999999.0)]
    public decimal? ServiceCharge { get; set; }

    public DateTime? PlannedDate { get; set; }
    [MaxLength(50)]
    public string? VisitTimeSlot { get; set; }

    [MaxLength(500)]
    public string? Address { get; set; }
    public int? AreaId { get; set; }
    public string? AreaName { get; set; }
    [MaxLength(500)]
    public string? MapLocation { get; set; }

    // Auth user id of the assigned technician (set by Core Management when assigning; changeable).
    public string? TechnicianId { get; set; }
    public string? TechnicianName { get; set; }

    /// <summary>
    /// Unlike the other required ids, StatusId has no range check, so 0 passes validation here.
    /// </summary>
    public int StatusId { get; set; }
    public string? StatusName { get; set; }
    public string? StatusColor { get; set; }

    // Note recorded with the current status change — shown above the Status badge in the timeline.
    [MaxLength(2000)]
    public string? StatusDescription { get; set; }

    // Filled by the technician
    [MaxLength(2000)]
    public string? TeamSpecifiedIssue { get; set; }
    [MaxLength(2000)]
    public string? FinalResolution { get; set; }
    [MaxLength(2000)]
    public string? RepairReplacementUtilized { get; set; }
    /// <summary>
    /// Each timestamp is nullable and carries no validation attribute.
    /// </summary>
    public DateTime? AssignedDateTime { get; set; }
    public DateTime? AcceptedDateTime { get; set; }
    public DateTime? CheckInDateTime { get; set; }
    public DateTime? CloseDateTime { get; set; }
    /// <summary>
    /// Nullable, with no range check, so a negative number is not rejected by validation.
    /// </summary>
    public int? TotalCallMinutes { get; set; }

    /// <summary>
    /// Values are untyped objects keyed by string; ICustomFieldValueService.CleanAsync checks them
    /// against the entity's active definitions.
    /// </summary>
    public Dictionary<string, object?>? CustomFields { get; set; }

    public string? CreatedBy { get; set; }
    public DateTime CreatedDate { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedDate { get; set; }
}
