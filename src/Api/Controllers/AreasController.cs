/*
 * Serves the area master list at its route; every action comes from the generic masters
 * controller.
 */
using Application.DTOs;
using Application.Services;
using Core.Entities;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[Route("api/masters/areas")]
public class AreasController(IMasterService<M_Area, MasterDto> masters) : MastersController<M_Area, MasterDto>(masters);
