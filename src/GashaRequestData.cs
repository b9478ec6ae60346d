using App.Model;
using UI.Module.Gasha;

/// <summary>
/// What the player chose in the gasha popup: the gasha, lump or single draw, ticket, paid-only
/// coin and box key, plus the box ids filled in from the result.
/// </summary>
public class GashaRequestData
{
    public IGasha SelectedGasha { get; set; }
    public bool IsLump { get; set; }
    public bool IsTicket { get; set; }
    public bool IsPayOnly { get; set; }
    public GashaKeyType KeyType { get; set; }

    public int BoxId { get; set; }
    public int GoldKeyId { get; set; }
    public int SilverKeyId { get; set; }
    public int BronzeKeyId { get; set; }

    public GashaType GashaType
    {
        get { return SelectedGasha.GetGashaType(); }
    }

    /// <summary>
    /// A draw paid for with coins (pay and premium gasha).
    /// </summary>
    public bool IsPay()
    {
        return GashaType == GashaType.Pay || GashaType == GashaType.Premium;
    }
}
