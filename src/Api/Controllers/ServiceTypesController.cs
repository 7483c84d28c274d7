/*
 * Serves the service type master list at its route; every action comes from the generic masters
 * controller.
 */
using Application.DTOs;
using Application.Services;
using Core.Entities;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[Route("api/masters/service-types")]
public class ServiceTypesController(IMasterService<M_ServiceType, MasterDto> masters) : MastersController<M_ServiceType, MasterDto>(masters);
