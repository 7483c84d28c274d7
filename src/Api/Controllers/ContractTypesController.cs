/*
 * Serves the contract type master list at its route; every action, including the Admin-only rule,
 * comes from the generic masters controller.
 */
using Application.DTOs;
using Application.Services;
using Core.Entities;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[Route("api/masters/contract-types")]
public class ContractTypesController(IMasterService<M_ContractType, MasterDto> masters) : MastersController<M_ContractType, MasterDto>(masters);
