namespace Core.Entities;

public class AppSetting
{
    /// <summary>
    /// Defaults to 1 because settings live in a single row, cached by IAppSettingsCache.
    /// </summary>
    public int Id { get; set; } = 1;

    // Company profile
    public string? CompanyName { get; set; }
    public string? CompanyAddress { get; set; }
    public string? CompanyPhone { get; set; }
    public string? CompanyEmail { get; set; }
    public byte[]? LogoImage { get; set; }
    public string? LogoContentType { get; set; }

    // Licence / subscription (the "licence" is subscription-based, not a key string).
    public DateTime? SubscriptionStartDate { get; set; }
    public DateTime? SubscriptionEndDate { get; set; }
    public bool IsDemoMode { get; set; }
    public DateTime? DemoStartDate { get; set; }
    public int? DemoDurationDays { get; set; }
    /// <summary>
    /// Defaults to 5 when the row is created without a value.
    /// </summary>
    public int MaxUsersAllowed { get; set; } = 5;

    // Feature toggles / numbering
    public bool TechnicianRoleEnabled { get; set; } = true;
    /// <summary>
    /// Prefix of operator-facing numbers, e.g. "AMC-" gives "AMC-003".
    /// </summary>
    public string ContractPrefix { get; set; } = "AMC-";
    public string ServicePrefix { get; set; } = "SRV-";

    // Audit
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedDate { get; set; }

    /// <summary>The date the licence currently runs out: the demo window while in demo mode, otherwise the subscription end date.</summary>
    public DateTime? GetEffectiveExpiryDate()
    {
        if (IsDemoMode)
        {
            // In demo mode a missing start or duration gives null; it never falls back to
            // SubscriptionEndDate. E.g. a demo started on day 1 with 14 days expires on day 15, at
            // the same time of day.
            return DemoStartDate.HasValue && DemoDurationDays.HasValue
                ? DemoStartDate.Value.AddDays(DemoDurationDays.Value)
                : null;
        }

        return SubscriptionEndDate;
    }
}
