/*
 * Contract for reading the log entries of one pickup order.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface IOrderLogRepository
{
    Task<List<OrderLog>> GetAllByOrderId(string orderId);
}
