/*
 * Handles sign-in and the signed-in user's own account over HTTP, passing each call to the auth
 * service with the request's cancellation token. Login and refresh carry no Authorize attribute
 * and also pass the client's IP address and user agent; revoke passes only the IP. The other
 * actions require authentication and hand the caller's claims principal to the service, which
 * works out the user from it.
 */
using Application.DTOs.Auth;
using Application.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[ApiController]
[Route("api/auth")]
public class AuthController(IAuthService auth) : ControllerBase
{
    /// <summary>
    /// Null when the connection reports no remote address.
    /// </summary>
    private string? IpAddress => HttpContext.Connection.RemoteIpAddress?.ToString();
    /// <summary>
    /// An absent header gives an empty string here, not null.
    /// </summary>
    private string? UserAgent => Request.Headers.UserAgent.ToString();

    [HttpPost("login")]
    public Task<AuthResponseDto> Login(LoginRequestDto request, CancellationToken cancellationToken) =>
        auth.LoginAsync(request, IpAddress, UserAgent, cancellationToken);

    [HttpPost("refresh")]
    public Task<AuthResponseDto> Refresh(RefreshTokenRequestDto request, CancellationToken cancellationToken) =>
        auth.RefreshAsync(request, IpAddress, UserAgent, cancellationToken);

    [Authorize]
    [HttpPost("revoke")]
    public async Task<IActionResult> Revoke(RevokeRefreshTokenRequestDto request, CancellationToken cancellationToken)
    {
        await auth.RevokeRefreshTokenAsync(request, IpAddress, cancellationToken);
        return NoContent();
    }

    [Authorize]
    [HttpGet("me")]
    public Task<AuthenticatedUserDto> Me(CancellationToken cancellationToken) => auth.GetCurrentUserAsync(User, cancellationToken);

    [Authorize]
    [HttpPost("change-password")]
    public async Task<IActionResult> ChangePassword(ChangePasswordRequestDto request, CancellationToken cancellationToken)
    {
        await auth.ChangePasswordAsync(User, request, cancellationToken);
        return NoContent();
    }

    [Authorize]
    [HttpPut("profile")]
    public Task<AuthenticatedUserDto> UpdateProfile(UpdateProfileRequestDto request, CancellationToken cancellationToken) =>
        auth.UpdateProfileAsync(User, request, cancellationToken);
}
