/*
 * Result of a sign-in or refresh: the access token and its expiry, the raw refresh token, and the
 * user's profile.
 */
namespace Application.DTOs.Auth;

public class AuthResponseDto
{
    public string AccessToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public AuthenticatedUserDto User { get; set; } = new();
}
