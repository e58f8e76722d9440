/*
 * Contract for finding cars that have a given colour.
 */
using Valsadex.Domain.Models;

namespace Valsadex.Data.API;

public interface ICarRepository
{
    Task<List<Car>> GetAllByColor(string color);
}
