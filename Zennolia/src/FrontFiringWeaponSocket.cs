/// <summary>
/// A socket for a weapon that fires straight ahead.
/// </summary>
public class FrontFiringWeaponSocket : Socket
{
}
