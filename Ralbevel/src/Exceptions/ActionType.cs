namespace Ralbevel.Exceptions
{
    /// <summary>
    /// What the program offers the user when a MissingComponentException reaches it.
    /// </summary>
    public enum ActionType
    {
        None = 0,
        OfferRepairAndOrUpdateFromBugreport = 1,
        BurningProcess = 2
    }
}
