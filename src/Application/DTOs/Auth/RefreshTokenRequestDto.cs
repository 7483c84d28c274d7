/*
 * Request body carrying the refresh token that IAuthService.RefreshAsync takes.
 */
namespace Application.DTOs.Auth;

public class RefreshTokenRequestDto
{
    public string RefreshToken { get; set; } = null!;
}
