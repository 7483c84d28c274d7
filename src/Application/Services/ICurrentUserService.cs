namespace Application.Services;

/// <summary>
/// Identifies who is making the current request.
/// </summary>
public interface ICurrentUserService
{
    /// <summary>
    /// Nullable, so callers must handle a request with no user id.
    /// </summary>
    string? UserId { get; }
    Task<string?> GetUserNameAsync();
    bool IsInRole(string role);
}
