/*
 * A customer record with contact, address, PAN, GSTIN, custom fields, an active flag and audit
 * stamps; contracts and services point at it through CustomerId.
 */
namespace Core.Entities;

public class Customer
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;

    public string? ContactPerson { get; set; }
    public string? PrimaryContactPerson { get; set; }
    public string? Phone { get; set; }
    public string? AltPhone { get; set; }
    public string? Website { get; set; }
    public string? Email { get; set; }

    public string? AddressLine1 { get; set; }
    public int? AreaId { get; set; }
    public string? MapLocation { get; set; }

    public string? PAN { get; set; }
    public string? GSTIN { get; set; }

    public Dictionary<string, object>? CustomFields { get; set; }

    /// <summary>
    /// New customers start active.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public string? CreatedBy { get; set; }
    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedDate { get; set; }

    // Navigation
    public M_Area? Area { get; set; }
    /// <summary>
    /// Both collections start empty rather than null, so items can be added before anything is
    /// loaded.
    /// </summary>
    public ICollection<Contract> Contracts { get; set; } = new List<Contract>();
    public ICollection<Service> Services { get; set; } = new List<Service>();
}
