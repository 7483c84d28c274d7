/*
 * One event in a service's history, such as a move between two named statuses, with who recorded
 * it and when.
 */
namespace Application.DTOs;

public class ServiceTimelineDto
{
    public long Id { get; set; }
    public string EventType { get; set; } = string.Empty;
    public string? FromStatusName { get; set; }
    public string? ToStatusName { get; set; }
    public string? Description { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedDate { get; set; }
}
