/*
 * Serves the issue type master list at its route; every action comes from the generic masters
 * controller.
 */
using Application.DTOs;
using Application.Services;
using Core.Entities;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[Route("api/masters/issue-types")]
public class IssueTypesController(IMasterService<M_IssueType, MasterDto> masters) : MastersController<M_IssueType, MasterDto>(masters);
