/*
 * Input for changing one's own password; Identity checks the current one.
 */
namespace Application.DTOs.Auth;

public class ChangePasswordRequestDto
{
    public string CurrentPassword { get; set; } = string.Empty;
    public string NewPassword { get; set; } = string.Empty;
}
