namespace Core.Entities;

/// <summary>
/// One row in a service's history - both the activity log (comments, field updates) and the
/// status-change trail. EventType distinguishes them.
/// </summary>
public class ServiceTimeline
{
    /// <summary>
    /// Long, because each service can collect many entries.
    /// </summary>
    public long Id { get; set; }
    public int ServiceId { get; set; }

    /// <summary>
    /// Nullable so comment and update rows can leave the status fields empty.
    /// </summary>
    public int? FromStatusId { get; set; }
    public string? FromStatusName { get; set; }   // snapshot so the trail survives status renames
    public int? ToStatusId { get; set; }
    public string? ToStatusName { get; set; }     // snapshot

    public string? Description { get; set; }      // the comment text, or the update summary
    /// <summary>
    /// The id and the display name are stored apart, so the name stays readable even if the user
    /// record changes.
    /// </summary>
    public string? CreatedById { get; set; }
    public string? CreatedBy { get; set; }        // snapshot for display

    /// <summary>
    /// Empty by default; set it so trail rows can be told apart from activity rows.
    /// </summary>
    public string EventType { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;

    // Navigation
    public Service Service { get; set; } = null!;
}
