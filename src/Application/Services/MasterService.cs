/*
 * Generic CRUD for simple named master records, with one closed instance per entity and DTO pair.
 * Names are trimmed, must be non-empty and must not already exist; EnsureValidAsync checks this
 * before create and update. Delete is refused while the repository reports the record in use.
 * Label supplies the readable name used in every error message, falling back to the entity's type
 * name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Application.DTOs;
using Application.Exceptions;
using AutoMapper;
using Core.Entities;
using Core.Interfaces;
using Core.Models;

namespace Application.Services
{
    public class MasterService<TEntity, TDto> : IMasterService<TEntity, TDto>
        where TEntity : MasterEntity, new()
        where TDto : MasterDto
    {
        private readonly IMasterRepository<TEntity> _repository;
        private readonly IMapper _mapper;

        /// <summary>
        /// A type missing from this table still works; its messages just use the CLR type name,
        /// such as "M_Foo not found." for a type named M_Foo.
        /// </summary>
        private static readonly Dictionary<Type, string> Labels = new()
        {
            { typeof(M_Area), "Area" },
            { typeof(M_ServiceType), "Service Type" },
            { typeof(M_IssueType), "Issue Type" },
            { typeof(M_ProductServiceItem), "Product / Service Item" },
            { typeof(M_ContractType), "Contract Type" },
            { typeof(M_PeriodSpan), "Period Span" }
        };

        private static string Label => Labels.TryGetValue(typeof(TEntity), out var label) ? label : typeof(TEntity).Name;

        public MasterService(IMasterRepository<TEntity> repository, IMapper mapper)
        {
            _repository = repository;
            _mapper = mapper;
        }

        public async Task<PagedResultDto<TDto>> GetAllAsync(PagedQuery query, bool activeOnly)
        {
            // The query is normalized before use, so the page number and size reported back are
            // the values after normalization, not the raw request.
            query.Normalize(50);
            var result = await _repository.GetAllAsync(query, activeOnly);

            return new PagedResultDto<TDto>
            {
                Items = _mapper.Map<IEnumerable<TDto>>(result.Items),
                TotalCount = result.TotalCount,
                PageNumber = query.PageNumber,
                PageSize = query.PageSize
            };
        }

        public async Task<TDto?> GetByIdAsync(int id)
        {
            var entity = await _repository.GetByIdAsync(id);
            return entity == null ? null : _mapper.Map<TDto>(entity);
        }

        public async Task<TDto> CreateAsync(TDto dto)
        {
            await EnsureValidAsync(dto.Name);

            var entity = _mapper.Map<TEntity>(dto);
            // Id is forced to 0 so a client-supplied id cannot choose the key, and the name is
            // trimmed even though the mapper already copied it.
            entity.Id = 0;
            entity.Name = dto.Name.Trim();
            entity.CreatedDate = DateTime.UtcNow;

            await _repository.AddAsync(entity);
            return _mapper.Map<TDto>(entity);
        }

        public async Task UpdateAsync(int id, TDto dto)
        {
            var entity = await _repository.GetByIdAsync(id) ?? throw new NotFoundException($"{Label} not found.");
            await EnsureValidAsync(dto.Name, excludeId: id);

            // Mapping the DTO onto the entity overwrites every mapped property, so Id and
            // CreatedDate are restored afterwards and an update can never change them.
            var createdDate = entity.CreatedDate;
            _mapper.Map(dto, entity);
            entity.Id = id;
            entity.Name = dto.Name.Trim();
            entity.CreatedDate = createdDate;

            await _repository.UpdateAsync(entity);
        }

        public async Task DeleteAsync(int id)
        {
            var entity = await _repository.GetByIdAsync(id) ?? throw new NotFoundException($"{Label} not found.");

            // Only unused records can be removed; the message directs the user to deactivate a
            // record that is still referenced.
            if (await _repository.IsInUseAsync(id))
                throw new ValidationException($"{Label} is in use and cannot be deleted. Mark it inactive instead.");

            await _repository.DeleteAsync(entity);
        }

        /// <summary>
        /// Returns an existing record when the trimmed name is found, otherwise creates a new
        /// active one; it skips EnsureValidAsync because the lookup has already ruled out an
        /// existing name.
        /// </summary>
        public async Task<TDto> GetOrCreateAsync(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ValidationException($"{Label} name is required.");

            var existing = await _repository.GetByNameAsync(name.Trim());
            if (existing != null)
                return _mapper.Map<TDto>(existing);

            var entity = new TEntity { Name = name.Trim(), IsActive = true, CreatedDate = DateTime.UtcNow };
            await _repository.AddAsync(entity);
            return _mapper.Map<TDto>(entity);
        }

        private async Task EnsureValidAsync(string name, int? excludeId = null)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ValidationException($"{Label} name is required.");

            // excludeId lets an update keep its own name, so saving record 5 under its current
            // name is not reported as a duplicate.
            if (await _repository.ExistsByNameAsync(name.Trim(), excludeId))
                throw new ValidationException($"{Label} '{name.Trim()}' already exists.");
        }
    }
}
