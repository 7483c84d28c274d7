namespace Infrastructure.Identity;

/// <summary>A refresh token handed out at sign-in; only its hash is stored.</summary>
public class RefreshToken
{
    public int Id { get; set; }
    public string UserId { get; set; } = string.Empty;
    public string TokenHash { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;
    public string? CreatedByIp { get; set; }
    public string? UserAgent { get; set; }
    public DateTime? RevokedDate { get; set; }

    public AppUser User { get; set; } = null!;
}
