/*
 * Handles sign-in, token refresh and revocation, and the signed-in user's profile and password, on
 * top of ASP.NET Core Identity and the app's database. Sign-in and refresh both end in IssueAsync,
 * which builds an HMAC-SHA256 signed JWT carrying the user's id, name and roles and stores a new
 * refresh token. The database holds only the SHA-256 hex hash of each refresh token, so
 * FindActiveAsync hashes the presented token and matches unrevoked, unexpired rows. Refresh marks
 * the old token revoked, and IssueAsync's single save persists that together with the new token.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Application.DTOs.Auth;
using Application.Exceptions;
using Application.Services;
using Infrastructure.Persistence;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Infrastructure.Identity;

public class AuthService(AppDbContext db, UserManager<AppUser> userManager, IOptions<JwtOptions> jwtOptions) : IAuthService
{
    /// <summary>
    /// Options are read once, when the service is built.
    /// </summary>
    private readonly JwtOptions _jwt = jwtOptions.Value;

    public async Task<AuthResponseDto> LoginAsync(LoginRequestDto request, string? ipAddress = null, string? userAgent = null, CancellationToken cancellationToken = default)
    {
        var user = await userManager.FindByNameAsync(request.UserName.Trim());
        // Lock-out is checked before the password, so a locked account gets no password check and
        // its failure count does not grow.
        if (user is not null && await userManager.IsLockedOutAsync(user))
            throw new AuthException("This account is locked; try again later.");
        // Unknown users and wrong passwords get the same message, so the reply does not show which
        // user names exist.
        if (user is null || !await userManager.CheckPasswordAsync(user, request.Password))
        {
            // Counts the failure against the account; Identity may then lock it, depending on its
            // lockout settings.
            if (user is not null)
                await userManager.AccessFailedAsync(user);
            throw new AuthException("Invalid user name or password.");
        }
        // The failure count is cleared once the password is right, even when the account then
        // turns out to be inactive.
        await userManager.ResetAccessFailedCountAsync(user);
        // Checked after the password, so only someone with the right password learns the account
        // is inactive.
        if (!user.IsActive)
            throw new AuthException("This account is inactive.");

        return await IssueAsync(user, ipAddress, userAgent, cancellationToken);
    }

    public async Task<AuthResponseDto> RefreshAsync(RefreshTokenRequestDto request, string? ipAddress = null, string? userAgent = null, CancellationToken cancellationToken = default)
    {
        // The token row comes with its User loaded, since the active check and IssueAsync both
        // need it.
        var token = await FindActiveAsync(request.RefreshToken, cancellationToken)
            ?? throw new AuthException("The refresh token is invalid or has expired.");
        if (!token.User.IsActive)
            throw new AuthException("This account is inactive.");

        // Only marked here; IssueAsync's SaveChangesAsync writes this revocation with the new
        // token, so each refresh token works once.
        token.RevokedDate = DateTime.UtcNow;
        return await IssueAsync(token.User, ipAddress, userAgent, cancellationToken);
    }

    public async Task RevokeRefreshTokenAsync(RevokeRefreshTokenRequestDto request, string? ipAddress = null, CancellationToken cancellationToken = default)
    {
        // An unknown, expired or already revoked token is ignored without an error, so revoking
        // twice does no harm.
        if (await FindActiveAsync(request.RefreshToken, cancellationToken) is { } token)
        {
            token.RevokedDate = DateTime.UtcNow;
            await db.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Throws AuthException when the principal matches no user.
    /// </summary>
    public async Task<AuthenticatedUserDto> GetCurrentUserAsync(ClaimsPrincipal principal, CancellationToken cancellationToken = default) =>
        await ToDtoAsync(await GetUserAsync(principal));

    public async Task ChangePasswordAsync(ClaimsPrincipal principal, ChangePasswordRequestDto request, CancellationToken cancellationToken = default)
    {
        var user = await GetUserAsync(principal);
        // Identity checks the current password and the new one's rules; any failure becomes a
        // ValidationException.
        IdentityCheck(await userManager.ChangePasswordAsync(user, request.CurrentPassword, request.NewPassword));
    }

    public async Task<AuthenticatedUserDto> UpdateProfileAsync(ClaimsPrincipal principal, UpdateProfileRequestDto request, CancellationToken cancellationToken = default)
    {
        var user = await GetUserAsync(principal);
        // Blank input clears the field and other input is trimmed, e.g. "  x  " is stored as "x".
        user.FullName = TextOrNull(request.FullName);
        user.Email = TextOrNull(request.Email);
        IdentityCheck(await userManager.UpdateAsync(user));
        return await ToDtoAsync(user);
    }

    /// <summary>Identity's errors as one ValidationException.</summary>
    internal static void IdentityCheck(IdentityResult result)
    {
        // Each error description is joined with a single space into one message.
        if (!result.Succeeded)
            throw new ValidationException(string.Join(" ", result.Errors.Select(x => x.Description)));
    }

    /// <summary>
    /// Whitespace-only input becomes null; anything else is returned trimmed.
    /// </summary>
    internal static string? TextOrNull(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// UserManager finds the user from the principal's user-id claim, by Identity's default the
    /// NameIdentifier claim that IssueAsync writes.
    /// </summary>
    private async Task<AppUser> GetUserAsync(ClaimsPrincipal principal) =>
        await userManager.GetUserAsync(principal) ?? throw new AuthException("User session not found.");

    /// <summary>
    /// Roles are queried from Identity on each call; a null UserName becomes an empty string.
    /// </summary>
    private async Task<AuthenticatedUserDto> ToDtoAsync(AppUser user) => new()
    {
        Id = user.Id,
        UserName = user.UserName ?? string.Empty,
        FullName = user.FullName,
        Email = user.Email,
        Roles = (await userManager.GetRolesAsync(user)).ToList()
    };

    /// <summary>
    /// A null token is hashed like an empty one rather than throwing; expiry is compared with the
    /// current UTC time inside the query.
    /// </summary>
    private Task<RefreshToken?> FindActiveAsync(string? refreshToken, CancellationToken cancellationToken)
    {
        var hash = Hash(refreshToken ?? string.Empty);
        return db.RefreshTokens.Include(x => x.User).FirstOrDefaultAsync(x =>
            x.TokenHash == hash && x.RevokedDate == null && x.ExpiresAt > DateTime.UtcNow, cancellationToken);
    }

    private async Task<AuthResponseDto> IssueAsync(AppUser user, string? ipAddress, string? userAgent, CancellationToken cancellationToken)
    {
        var profile = await ToDtoAsync(user);
        // The same instant is the JWT's exp and the response's ExpiresAt; e.g. AccessTokenMinutes
        // 15 gives fifteen minutes from now.
        var expiresAt = DateTime.UtcNow.AddMinutes(_jwt.AccessTokenMinutes);
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id),
            new(ClaimTypes.Name, profile.UserName)
        };
        // One Role claim per role, so role checks see each of them.
        claims.AddRange(profile.Roles.Select(role => new Claim(ClaimTypes.Role, role)));

        // JsonWebTokenHandler returns the compact signed JWT string, signed with the key from
        // SigningKey.
        var accessToken = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(claims),
            Issuer = _jwt.Issuer,
            Audience = _jwt.Audience,
            Expires = expiresAt,
            SigningCredentials = new SigningCredentials(SigningKey(_jwt), SecurityAlgorithms.HmacSha256)
        });

        // 48 random bytes give 64 Base64Url characters with no padding; the raw value goes back to
        // the caller and only its hash is stored.
        var refreshToken = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(48));
        // The row records the caller's IP and user agent and expires after RefreshTokenDays.
        db.RefreshTokens.Add(new RefreshToken
        {
            UserId = user.Id,
            TokenHash = Hash(refreshToken),
            ExpiresAt = DateTime.UtcNow.AddDays(_jwt.RefreshTokenDays),
            CreatedByIp = ipAddress,
            UserAgent = userAgent
        });
        // One save persists the new token and any revocation marked by RefreshAsync.
        await db.SaveChangesAsync(cancellationToken);

        return new AuthResponseDto { AccessToken = accessToken, RefreshToken = refreshToken, ExpiresAt = expiresAt, User = profile };
    }

    /// <summary>
    /// Public and static so the same key can be built from JwtOptions outside this class; the key
    /// bytes are the UTF-8 encoding of the configured Key, and HMAC-SHA256 signing expects at least
    /// 256 bits, i.e. 32 bytes.
    /// </summary>
    public static SymmetricSecurityKey SigningKey(JwtOptions jwt) => new(Encoding.UTF8.GetBytes(jwt.Key));

    /// <summary>
    /// Upper-case hex of SHA-256, 64 characters; the same input always gives the same hash, so
    /// lookup by equality works.
    /// </summary>
    private static string Hash(string token) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token)));
}
