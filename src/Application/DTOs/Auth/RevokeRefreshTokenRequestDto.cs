/*
 * Request body carrying the refresh token that IAuthService.RevokeRefreshTokenAsync takes.
 */
namespace Application.DTOs.Auth;

public class RevokeRefreshTokenRequestDto
{
    public string RefreshToken { get; set; } = null!;
}
