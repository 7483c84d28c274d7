/*
 * A user's id and display name for pick lists.
 */
namespace Application.DTOs;

public class UserOptionDto
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}
