/*
 * Holds a user record with login name, password, email and mobile, plus two boolean rights flags,
 * on top of the Entity id and dates.
 */
namespace Valsadex.Domain.Models;

/// <summary>
/// A user of the system.
/// </summary>
public class User : Entity
{
    public string UserName { get; set; } = null!;
    public string Password { get; set; } = null!;
    public string Email { get; set; } = null!;
    public string Mobile { get; set; } = null!;
    public bool IsUser { get; set; }
    public bool IsSuperUser { get; set; }
}
