using System.ComponentModel.DataAnnotations;

namespace Application.DTOs;

/// <summary>
/// Full layout/config of the header settings (admin GET/PUT). The logo is NOT here
/// — it's a separate endpoint because of its size. Subscription fields are editable too.
/// </summary>
public class AppSettingDto
{
    /// <summary>
    /// Length limits are enforced by model validation on the admin PUT, and the same rules apply to
    /// each string property below.
    /// </summary>
    [MaxLength(200)]
    public string? CompanyName { get; set; }

    [MaxLength(500)]
    public string? CompanyAddress { get; set; }

    [MaxLength(50)]
    public string? CompanyPhone { get; set; }

    [MaxLength(200)]
    public string? CompanyEmail { get; set; }

    /// <summary>True when a logo image has been uploaded. GET only.</summary>
    public bool HasLogo { get; set; }

    public DateTime? SubscriptionStartDate { get; set; }
    public DateTime? SubscriptionEndDate { get; set; }
    public bool IsDemoMode { get; set; }
    public DateTime? DemoStartDate { get; set; }

    [Range(1, 3650)]  // one day to ten years
    public int? DemoDurationDays { get; set; }

    [Range(1, 1000)]
    public int MaxUsersAllowed { get; set; } = 5;

    public bool TechnicianRoleEnabled { get; set; } = true;

    /// <summary>
    /// Required rejects null and empty strings, and an omitted prefix keeps the initializer
    /// default.
    /// </summary>
    [Required]
    [MaxLength(10)]
    public string ContractPrefix { get; set; } = "AMC-";

    [Required]
    [MaxLength(10)]
    public string ServicePrefix { get; set; } = "SRV-";

    /// <summary>Seat count currently occupied. GET only.</summary>
    public int UsersInUse { get; set; }

    /// <summary>Computed from demo mode / subscription, read-only. GET only.</summary>
    public DateTime? EffectiveExpiryDate { get; set; }

    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedDate { get; set; }
}
