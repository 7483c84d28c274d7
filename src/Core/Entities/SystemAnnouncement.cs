namespace Core.Entities;

/// <summary>A notice shown to every signed-in user while it is active.</summary>
public class SystemAnnouncement
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    /// <summary>
    /// New announcements show immediately unless switched off.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public string? CreatedBy { get; set; }
    /// <summary>
    /// Defaults to the UTC time the object was created.
    /// </summary>
    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;
}
