/*
 * Client-side shape of a custom field definition on a customer, contract or service. Unlike the
 * entity, FieldKey may be null here.
 */
namespace Application.DTOs;

public class CustomFieldDefinitionDto
{
    public int Id { get; set; }
    public string EntityName { get; set; } = string.Empty;
    public string? FieldKey { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    /// <summary>
    /// CustomFieldTypes names the known kinds.
    /// </summary>
    public string FieldType { get; set; } = string.Empty;
    public string? Options { get; set; }
    public bool IsRequired { get; set; }
    public bool ShowInList { get; set; }
    public bool IsActive { get; set; } = true;
    public int SortOrder { get; set; }
}
