namespace Core.Constants;

/// <summary>
/// Stable ids of the lifecycle statuses: New, Assigned, Open, Closed. Use these instead of
/// repeating bare 1..4 literals.
/// </summary>
public static class ServiceStatusIds
{
    /// <summary>
    /// Ids are fixed: they are compared with stored status ids.
    /// </summary>
    public const int New = 1;
    public const int Assigned = 2;
    public const int Open = 3;
    public const int Closed = 4;

    /// <summary>Statuses still in progress (not closed).</summary>
    public static readonly int[] WorkflowOnly = [New, Assigned, Open];

    /// <summary>
    /// WorkflowOnly plus Closed; use this when closed jobs count too.
    /// </summary>
    public static readonly int[] All = [New, Assigned, Open, Closed];
}
