/*
 * Sign-in credentials; the user name is trimmed before lookup.
 */
namespace Application.DTOs.Auth;

public class LoginRequestDto
{
    public string UserName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}
