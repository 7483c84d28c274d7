namespace Core.Entities;

/// <summary>Common shape of the master data lists (areas, service types, ...).</summary>
public abstract class MasterEntity
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Rows are active by default.
    /// </summary>
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// Defaults to the UTC time the object was created.
    /// </summary>
    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;
}
