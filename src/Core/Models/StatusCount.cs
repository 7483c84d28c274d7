namespace Core.Models;

/// <summary>How many services stand in one status.</summary>
public class StatusCount
{
    public int StatusId { get; set; }
    /// <summary>
    /// When built from a grouping of services, Count is at least one; statuses with no services do
    /// not appear.
    /// </summary>
    public int Count { get; set; }
}
