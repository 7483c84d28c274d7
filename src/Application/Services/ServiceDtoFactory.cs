using Application.DTOs;
using AutoMapper;
using Core.Entities;

namespace Application.Services;

/// <summary>
/// Maps Service entities to cross-module DTOs and resolves technician user ids
/// to display names. Users stay in Infrastructure, so Application reaches them
/// via IUserDirectory and they are batched once per display call.
/// </summary>
public class ServiceDtoFactory
{
    private readonly IMapper _mapper;
    private readonly IUserDirectory _userDirectory;

    public ServiceDtoFactory(IMapper mapper, IUserDirectory userDirectory)
    {
        _mapper = mapper;
        _userDirectory = userDirectory;
    }

    public async Task<List<ServiceDto>> CreateAsync(IEnumerable<Service> services)
    {
        var items = _mapper.Map<List<ServiceDto>>(services);

        // Blank technician ids are skipped and duplicates removed, so the directory is asked once
        // per distinct technician.
        var userIds = items
            .Where(x => !string.IsNullOrWhiteSpace(x.TechnicianId))
            .Select(x => x.TechnicianId!)
            .Distinct()
            .ToList();

        // No technician on any row, so the directory call is skipped entirely.
        if (userIds.Count == 0)
            return items;

        var names = await _userDirectory.GetNamesAsync(userIds);
        foreach (var item in items)
        {
            // An id the directory does not return leaves TechnicianName as mapped.
            if (item.TechnicianId != null && names.TryGetValue(item.TechnicianId, out var name))
                item.TechnicianName = name;
        }

        return items;
    }

    public async Task<ServiceDto> CreateAsync(Service service)
    {
        // One input yields one mapped item, so index 0 is that service.
        var items = await CreateAsync(new[] { service });
        return items[0];
    }
}
