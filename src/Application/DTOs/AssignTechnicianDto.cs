/*
 * Request body carrying the technician id to assign to a service.
 */
namespace Application.DTOs;

public class AssignTechnicianDto
{
    public string? TechnicianId { get; set; }
}
