/*
 * Contract for reading order images, either all of them or one order's.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface IOrderImageRepository
{
    Task<List<OrderImage>> GetAll();
    Task<List<OrderImage>> GetByOrderId(string orderId);
}
