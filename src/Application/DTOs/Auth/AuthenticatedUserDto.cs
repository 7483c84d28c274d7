/*
 * Profile of the signed-in user, with the role names Identity reports for that user.
 */
namespace Application.DTOs.Auth;

public class AuthenticatedUserDto
{
    public string Id { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string? FullName { get; set; }
    public string? Email { get; set; }
    public IReadOnlyList<string> Roles { get; set; } = Array.Empty<string>();
}
