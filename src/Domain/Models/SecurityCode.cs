namespace Valsadex.Domain.Models;

/// <summary>
/// A one-time password sent to a mobile number.
/// </summary>
public class SecurityCode : Entity
{
    public string Mobile { get; set; } = null!;
    public string OTP { get; set; } = null!;
    public DateTime Expiry { get; set; }
}
