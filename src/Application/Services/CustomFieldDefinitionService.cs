/*
 * Validates and stores custom field definitions, each tied to one of a fixed set of entities.
 * Create and update run incoming values through the static normalizers. Entity and type names are
 * matched case-insensitively against CustomFieldEntities and CustomFieldTypes and replaced by the
 * list's own spelling. Options are kept only for dropdowns, and a key is derived from the display
 * name when none is given. Create rejects a key already used for the same entity, while update
 * never changes the key or entity. Update and delete throw NotFoundException for an unknown id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Application.DTOs;
using Application.Exceptions;
using AutoMapper;
using Core.Constants;
using Core.Entities;
using Core.Interfaces;

namespace Application.Services
{
    /// <summary>
    /// CRUD for custom field definitions (the tenant admin's fields).
    /// </summary>
    public class CustomFieldDefinitionService : ICustomFieldDefinitionService
    {
        private readonly ICustomFieldDefinitionRepository _repository;
        private readonly IMapper _mapper;

        public CustomFieldDefinitionService(ICustomFieldDefinitionRepository repository, IMapper mapper)
        {
            _repository = repository;
            _mapper = mapper;
        }

        public async Task<IReadOnlyList<CustomFieldDefinitionDto>> GetAllAsync(string entityName, bool activeOnly)
        {
            // An empty or whitespace entity name becomes null here instead of an error, and that
            // null is passed on as the repository filter; a non-empty unknown name still throws.
            var definitions = await _repository.GetAllAsync(NormalizeEntity(entityName, allowEmpty: true), activeOnly);
            return _mapper.Map<List<CustomFieldDefinitionDto>>(definitions);
        }

        public async Task<CustomFieldDefinitionDto> CreateAsync(CustomFieldDefinitionDto dto)
        {
            var entityName = NormalizeEntity(dto.EntityName, allowEmpty: false);
            var fieldType = NormalizeType(dto.FieldType);
            // The key falls back to the display name when FieldKey is blank, e.g. DisplayName
            // "Site Code" with no key gives "siteCode". BuildKey accepts null, so the display-name
            // check can safely come after this line.
            var fieldKey = BuildKey(string.IsNullOrWhiteSpace(dto.FieldKey) ? dto.DisplayName : dto.FieldKey);

            if (string.IsNullOrWhiteSpace(dto.DisplayName))
                throw new ValidationException("Display name is required.");
            // A key comes out empty when its source has no letter or digit at all, e.g. "--" or
            // "...".
            if (fieldKey.Length == 0)
                throw new ValidationException("Field key must contain letters or numbers.");

            // Uniqueness is checked per entity, using the canonical entity name and the built key,
            // so the same key may still exist under another entity.
            if (await _repository.KeyExistsAsync(entityName, fieldKey))
                throw new ValidationException($"A {entityName} custom field with key '{fieldKey}' already exists.");

            var entity = new CustomFieldDefinition
            {
                EntityName = entityName,
                FieldKey = fieldKey,
                DisplayName = dto.DisplayName.Trim(),
                FieldType = fieldType,
                Options = NormalizeOptions(fieldType, dto.Options),
                IsRequired = dto.IsRequired,
                ShowInList = dto.ShowInList,
                IsActive = dto.IsActive,
                SortOrder = dto.SortOrder,
                CreatedDate = DateTime.UtcNow
            };

            // The DTO is mapped only after AddAsync, so it reflects any values the repository
            // assigns to the entity during the add.
            await _repository.AddAsync(entity);
            return _mapper.Map<CustomFieldDefinitionDto>(entity);
        }

        public async Task UpdateAsync(int id, CustomFieldDefinitionDto dto)
        {
            var existing = await _repository.GetByIdAsync(id)
                ?? throw new NotFoundException("Custom field not found.");

            if (string.IsNullOrWhiteSpace(dto.DisplayName))
                throw new ValidationException("Display name is required.");

            var fieldType = NormalizeType(dto.FieldType);

            // FieldKey and EntityName are immutable — values are stored against them.
            existing.DisplayName = dto.DisplayName.Trim();
            existing.FieldType = fieldType;
            // Switching a field away from dropdown clears its options to null, and switching to
            // dropdown makes the update throw unless at least one option is supplied.
            existing.Options = NormalizeOptions(fieldType, dto.Options);
            existing.IsRequired = dto.IsRequired;
            existing.ShowInList = dto.ShowInList;
            existing.IsActive = dto.IsActive;
            existing.SortOrder = dto.SortOrder;

            await _repository.UpdateAsync(existing);
        }

        public async Task DeleteAsync(int id)
        {
            var existing = await _repository.GetByIdAsync(id)
                ?? throw new NotFoundException("Custom field not found.");

            await _repository.DeleteAsync(existing);
        }

        /// <summary>
        /// Returns the spelling stored in CustomFieldEntities, so input that differs only in case
        /// or surrounding spaces is saved in one consistent form.
        /// </summary>
        private static string? NormalizeEntity(string? entityName, bool allowEmpty)
        {
            if (string.IsNullOrWhiteSpace(entityName))
            {
                if (allowEmpty) return null;
                throw new ValidationException("Entity is required.");
            }

            var match = CustomFieldEntities.All
                .FirstOrDefault(x => string.Equals(x, entityName.Trim(), StringComparison.OrdinalIgnoreCase));

            return match ?? throw new ValidationException(
                $"Unknown entity '{entityName}'. Use Customer, Contract or Service.");
        }

        /// <summary>
        /// A null type trims to null, matches no entry and throws like any unknown name.
        /// </summary>
        private static string NormalizeType(string? fieldType)
        {
            var match = CustomFieldTypes.All
                .FirstOrDefault(x => string.Equals(x, fieldType?.Trim(), StringComparison.OrdinalIgnoreCase));

            return match ?? throw new ValidationException(
                $"Unknown field type '{fieldType}'.");
        }

        /// <summary>Options only exist for dropdowns; one per line, trimmed, de-duplicated.</summary>
        private static string? NormalizeOptions(string fieldType, string? options)
        {
            // This compares against the literal "dropdown", so it relies on NormalizeType having
            // already returned the canonical spelling.
            if (fieldType != "dropdown") return null;

            // TrimEntries also strips '\r', so CRLF input works. Example: "Red\r\n red \n\nBlue"
            // becomes "Red\nBlue", keeping the first spelling of the case-insensitive duplicate.
            var choices = (options ?? string.Empty)
                .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            if (choices.Count == 0)
                throw new ValidationException("A dropdown field needs at least one option (one per line).");

            return string.Join('\n', choices);
        }

        /// <summary>Display name → camelCase key: "Site Code" → "siteCode", "Port No." → "portNo".</summary>
        private static string BuildKey(string? source)
        {
            // Every character that is not a letter or digit becomes a space before splitting, e.g.
            // "Port No." becomes "Port No " and then ["Port", "No"].
            var words = new string((source ?? string.Empty).Select(ch => char.IsLetterOrDigit(ch) ? ch : ' ').ToArray())
                .Split(' ', StringSplitOptions.RemoveEmptyEntries);

            var sb = new StringBuilder();
            foreach (var word in words)
            {
                // Only the first character of each word changes case and the rest is kept as
                // typed, so "ID Number" becomes "iDNumber".
                sb.Append(sb.Length == 0 ? char.ToLowerInvariant(word[0]) : char.ToUpperInvariant(word[0]))
                    .Append(word.Substring(1));
            }

            var key = sb.ToString();

            // A key must not start with a digit, so prefix it.
            if (key.Length > 0 && char.IsDigit(key[0])) key = "f" + key;

            // The 60-character cap applies after the "f" prefix, so "2nd Site" becomes "f2ndSite"
            // and a digit-led key still fits within 60.
            return key.Length <= 60 ? key : key.Substring(0, 60);
        }
    }
}
