namespace Core.Models;

/// <summary>One page of rows and the count of every matching row.</summary>
public class PagedList<T>
{
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public IReadOnlyList<T> Items { get; set; } = Array.Empty<T>();
    /// <summary>
    /// Counts every match, not just this page.
    /// </summary>
    public int TotalCount { get; set; }
}
