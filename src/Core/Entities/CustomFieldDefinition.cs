namespace Core.Entities;

/// <summary>A tenant-defined extra field on Customer, Contract or Service.</summary>
public class CustomFieldDefinition
{
    public int Id { get; set; }
    /// <summary>
    /// The owner entity, matching the name passed to CleanAsync, such as "Service".
    /// </summary>
    public string EntityName { get; set; } = string.Empty;
    public string FieldKey { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string FieldType { get; set; } = string.Empty;
    /// <summary>Dropdown choices, one per line.</summary>
    public string? Options { get; set; }
    public bool IsRequired { get; set; }
    public bool ShowInList { get; set; }
    /// <summary>
    /// New definitions are active until switched off.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public int SortOrder { get; set; }
    /// <summary>
    /// Defaults to the UTC time the object was created.
    /// </summary>
    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;
}
