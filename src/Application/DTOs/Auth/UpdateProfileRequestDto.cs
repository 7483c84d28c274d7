/*
 * Profile edits; blank or whitespace values clear the stored field.
 */
namespace Application.DTOs.Auth;

public class UpdateProfileRequestDto
{
    public string? FullName { get; set; }
    public string? Email { get; set; }
}
