/// <summary>
/// The local player's body while somebody carries it: it does not walk and monsters do not touch it.
/// </summary>
public static class CarriedBody
{
    /// <summary>Set from the server's heldBy: true while another player holds us.</summary>
    public static bool Carried;
}
