/*
 * Shared shape of the master lists; AutoMapper maps it both ways.
 */
namespace Application.DTOs;

public class MasterDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
}
