/*
 * Reads the caller's id from the request's claims and finds a display name through the user
 * directory.
 */
using System.Security.Claims;
using Application.Services;
using Microsoft.AspNetCore.Http;

namespace Infrastructure.Identity;

/// <summary>The caller of the current request, from its claims.</summary>
public class CurrentUserService(IHttpContextAccessor accessor, IUserDirectory users) : ICurrentUserService
{
    private ClaimsPrincipal? Principal => accessor.HttpContext?.User;

    public string? UserId => Principal?.FindFirstValue(ClaimTypes.NameIdentifier);

    public async Task<string?> GetUserNameAsync()
    {
        if (UserId is not { } id)
            return null;

        // The directory's name comes first; if the id has no user row, the identity name claim is
        // used instead.
        return (await users.GetNamesAsync([id])).GetValueOrDefault(id) ?? Principal?.Identity?.Name;
    }

    public bool IsInRole(string role) => Principal?.IsInRole(role) ?? false;
}
