namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Which video sites parser the about dialog reports.
    /// </summary>
    public enum HDX4VIDEOSITESVERSION
    {
        HDX4VideoSitesVersion1,
        HDX4VideoSitesVersion3
    }

    /// <summary>
    /// Mode of the add-ons view of the registration dialog.
    /// </summary>
    public enum ENUM_ADDONSMODE
    {
        ADDONSMODE_NONE
    }

    /// <summary>
    /// Edition offered by the registration dialog's buttons; None until one is read.
    /// </summary>
    public enum EditionType
    {
        None,
        Free,
        Full,
        Demo
    }
}
