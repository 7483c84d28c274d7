namespace Application.DTOs;

/// <summary>
/// Slim, role-agnostic layout payload for the header — what every user's browser
/// fetches to render the topbar.
/// </summary>
public class EffectiveAppSettingsDto
{
    /// <summary>
    /// null! sets no runtime value, so whoever builds this must fill it.
    /// </summary>
    public string CompanyName { get; set; } = null!;

    /// <summary>
    /// Defaults to an empty string rather than null, so the header always receives strings.
    /// </summary>
    public string TimeZoneId { get; set; } = string.Empty;
    public string UtcOffset { get; set; } = string.Empty;

    /// <summary>Currency symbol/code for amounts, like "₹" — empty means none shown.</summary>
    public string CurrencySymbol { get; set; } = string.Empty;

    public bool HasLogo { get; set; }
    public bool TechnicianRoleEnabled { get; set; }

    public DateTime? ExpiryDate { get; set; }
    public int? DaysLeft { get; set; }
    public bool IsDemoMode { get; set; }
}
