/*
 * Serves the period span list through the generic masters controller, using PeriodSpanDto in place
 * of the plain master DTO.
 */
using Application.DTOs;
using Application.Services;
using Core.Entities;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[Route("api/masters/period-spans")]
public class PeriodSpansController(IMasterService<M_PeriodSpan, PeriodSpanDto> masters) : MastersController<M_PeriodSpan, PeriodSpanDto>(masters);
