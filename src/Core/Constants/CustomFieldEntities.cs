namespace Core.Constants;

/// <summary>Entity names recorded against custom field definitions.</summary>
public static class CustomFieldEntities
{
    public const string Customer = "Customer";
    public const string Contract = "Contract";
    public const string Service = "Service";

    /// <summary>
    /// Every entity name a custom field definition may target; add new ones here too.
    /// </summary>
    public static readonly string[] All = [Customer, Contract, Service];
}
