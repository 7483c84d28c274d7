/*
 * Serves the product service item master list at its route; every action comes from the generic
 * masters controller.
 */
using Application.DTOs;
using Application.Services;
using Core.Entities;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[Route("api/masters/product-service-items")]
public class ProductServiceItemsController(IMasterService<M_ProductServiceItem, MasterDto> masters) : MastersController<M_ProductServiceItem, MasterDto>(masters);
