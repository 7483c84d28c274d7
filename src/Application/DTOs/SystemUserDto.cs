/*
 * A sign-in account as listed for administration, with one role name and an active flag.
 */
namespace Application.DTOs;

public class SystemUserDto
{
    public string Id { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string? FullName { get; set; }
    public string? Email { get; set; }
    public string? Role { get; set; }
    public bool IsActive { get; set; }
}
