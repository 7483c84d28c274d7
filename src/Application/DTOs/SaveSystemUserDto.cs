using Application.Validation;

namespace Application.DTOs;

/// <summary>
/// Create and update body for a user. Role is a single name, unlike the Roles list on
/// AuthenticatedUserDto.
/// </summary>
public class SaveSystemUserDto
{
    public string UserName { get; set; } = string.Empty;
    public string? FullName { get; set; }
    [OptionalEmailAddress]
    public string? Email { get; set; }
    public string Role { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    /// <summary>Required on create; on update, left empty keeps the current password.</summary>
    public string? Password { get; set; }
}
