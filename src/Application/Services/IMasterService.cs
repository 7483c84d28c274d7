using Application.DTOs;
using Core.Entities;
using Core.Models;

namespace Application.Services;

public interface IMasterService<TEntity, TDto>
    where TEntity : MasterEntity
    where TDto : MasterDto
{
    Task<PagedResultDto<TDto>> GetAllAsync(PagedQuery query, bool activeOnly);
    Task<TDto> GetByIdAsync(int id);
    Task<TDto> CreateAsync(TDto dto);
    Task UpdateAsync(int id, TDto dto);
    Task DeleteAsync(int id);

    /// <summary>
    /// Returns the row with the given name, creating it if there is none.
    /// </summary>
    Task<TDto> GetOrCreateAsync(string name);
}
