/*
 * Authentication contract. Login and refresh return an AuthResponseDto, and refresh tokens can be
 * revoked. The signed-in user, identified by a ClaimsPrincipal, can read their profile and change
 * their own profile and password. Client ip address and user agent are optional, and every method
 * accepts an optional cancellation token.
 */
using System.Security.Claims;
using Application.DTOs.Auth;

namespace Application.Services;

public interface IAuthService
{
    Task<AuthResponseDto> LoginAsync(LoginRequestDto request, string? ipAddress = null, string? userAgent = null, CancellationToken cancellationToken = default);

    Task<AuthResponseDto> RefreshAsync(RefreshTokenRequestDto request, string? ipAddress = null, string? userAgent = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes only the ip address, no user agent.
    /// </summary>
    Task RevokeRefreshTokenAsync(RevokeRefreshTokenRequestDto request, string? ipAddress = null, CancellationToken cancellationToken = default);

    Task<AuthenticatedUserDto> GetCurrentUserAsync(ClaimsPrincipal principal, CancellationToken cancellationToken = default);

    /// <summary>
    /// Changes the signed-in user's own password.
    /// </summary>
    Task ChangePasswordAsync(ClaimsPrincipal principal, ChangePasswordRequestDto request, CancellationToken cancellationToken = default);

    /// <summary>Updates the signed-in user's own profile; returns the refreshed profile.</summary>
    Task<AuthenticatedUserDto> UpdateProfileAsync(ClaimsPrincipal principal, UpdateProfileRequestDto request, CancellationToken cancellationToken = default);
}
