/*
 * Contract for reading an order's issue messages, either all of them or only the latest.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface IOrderIssueMessageRepository
{
    Task<List<OrderIssueMessage>> GetAllByOrderId(string orderId);
    Task<OrderIssueMessage> GetLatest(string orderId);
}
