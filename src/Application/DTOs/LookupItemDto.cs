/*
 * Minimal id-and-name pair for pick lists.
 */
namespace Application.DTOs;

public class LookupItemDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
