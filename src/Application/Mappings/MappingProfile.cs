/*
 * Declares the AutoMapper maps between entities and DTOs: two-way for the master lists and period
 * spans, entity-to-DTO only for statuses, custom field definitions, customers, contracts and
 * services.
 */
using Application.DTOs;
using AutoMapper;
using Core.Entities;

namespace Application.Mappings;

public class MappingProfile : Profile
{
    public MappingProfile()
    {
        // ReverseMap also lets a MasterDto be mapped back onto the entity.
        CreateMap<M_Area, MasterDto>().ReverseMap();
        CreateMap<M_ServiceType, MasterDto>().ReverseMap();
        CreateMap<M_IssueType, MasterDto>().ReverseMap();
        CreateMap<M_ProductServiceItem, MasterDto>().ReverseMap();
        CreateMap<M_ContractType, MasterDto>().ReverseMap();
        CreateMap<M_PeriodSpan, PeriodSpanDto>().ReverseMap();

        CreateMap<M_ServiceStatus, ServiceStatusDto>();
        CreateMap<CustomFieldDefinition, CustomFieldDefinitionDto>();
        CreateMap<Customer, CustomerDto>();
        // CustomerName, AreaName, ContractTypeName, ... are flattened from the navigations.
        CreateMap<Contract, ContractDto>();
        // TotalCallMinutes is whole minutes from check-in to close, cut down by the int cast; e.g.
        // 09:00:00 to 10:30:45 is 90.75 minutes, giving 90. It stays null unless both times are
        // set.
        CreateMap<Service, ServiceDto>()
            .ForMember(d => d.ContractNo, o => o.MapFrom(s => s.Contract!.ContractNo))
            .ForMember(d => d.StatusColor, o => o.MapFrom(s => s.Status.ColorCode))
            .ForMember(d => d.TotalCallMinutes, o => o.MapFrom(s => s.CheckInDateTime != null && s.CloseDateTime != null
                ? (int?)(s.CloseDateTime.Value - s.CheckInDateTime.Value).TotalMinutes
                : null));
    }
}
