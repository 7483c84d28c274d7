/*
 * Holds the JWT settings bound from configuration: the signing key, issuer, audience and token
 * lifetimes. Access tokens default to 60 minutes and refresh tokens to 14 days.
 */
namespace Infrastructure.Identity;

/// <summary>The "Jwt" configuration section.</summary>
public class JwtOptions
{
    public const string SectionName = "Jwt";

    public string Key { get; set; } = string.Empty;
    public string Issuer { get; set; } = string.Empty;
    public string Audience { get; set; } = string.Empty;
    public int AccessTokenMinutes { get; set; } = 60;
    public int RefreshTokenDays { get; set; } = 14;
}
