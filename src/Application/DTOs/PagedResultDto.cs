/*
 * One page of items; TotalCount covers every match, not just Items.
 */
namespace Application.DTOs;

public class PagedResultDto<T>
{
    public IEnumerable<T> Items { get; set; } = Array.Empty<T>();
    public int TotalCount { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}
