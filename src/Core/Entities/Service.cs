namespace Core.Entities;

public class Service
{
    public int Id { get; set; }
    /// <summary>
    /// Operator-facing number such as "SRV-001", distinct from Id; empty by default.
    /// </summary>
    public string ServiceNo { get; set; } = string.Empty;

    /// <summary>
    /// Required even when ContractId is null, so every job has a customer.
    /// </summary>
    public int CustomerId { get; set; }
    /// <summary>
    /// Set when the job was raised from a contract (AMC); null for a visit raised for a
    /// customer with no covering contract.
    /// </summary>
    public int? ContractId { get; set; }

    public string? ContactPerson { get; set; }
    public string? ContactNumber { get; set; }
    public string? AltContactNumber { get; set; }

    public int? ProductServiceItemId { get; set; }
    /// <summary>
    /// Service type and issue type are non-nullable, so every job needs both.
    /// </summary>
    public int ServiceTypeId { get; set; }
    public int IssueTypeId { get; set; }
    public string? ReportedIssue { get; set; }

    /// <summary>What the visit was billed at. Optional: not every call is a charged visit.</summary>
    public decimal? ServiceCharge { get; set; }

    public DateTime? PlannedDate { get; set; }
    public string? VisitTimeSlot { get; set; }

    public string? Address { get; set; }
    public int? AreaId { get; set; }
    public string? MapLocation { get; set; }

    /// <summary>Id of the assigned technician user.</summary>
    public string? TechnicianId { get; set; }

    /// <summary>References M_ServiceStatus.</summary>
    public int StatusId { get; set; }

    public string? TeamSpecifiedIssue { get; set; }
    public string? FinalResolution { get; set; }
    public string? RepairReplacementUtilized { get; set; }

    // Stage markers - the chronological trail of the job. All optional.
    public DateTime? AssignedDateTime { get; set; }
    public DateTime? AcceptedDateTime { get; set; }
    public DateTime? CheckInDateTime { get; set; }
    public DateTime? CloseDateTime { get; set; }

    /// <summary>
    /// Values keyed by field key; definitions use CustomFieldEntities.Service.
    /// </summary>
    public Dictionary<string, object>? CustomFields { get; set; }

    public string? CreatedBy { get; set; }
    /// <summary>
    /// UTC instant; convert with BusinessTime before showing a date.
    /// </summary>
    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedDate { get; set; }

    // Navigation
    public Customer Customer { get; set; } = null!;
    public Contract? Contract { get; set; }
    public M_ProductServiceItem? ProductServiceItem { get; set; }
    /// <summary>
    /// null! only quiets nullability warnings; these three are required relations.
    /// </summary>
    public M_ServiceType ServiceType { get; set; } = null!;
    public M_IssueType IssueType { get; set; } = null!;
    public M_Area? Area { get; set; }
    public M_ServiceStatus Status { get; set; } = null!;
}
