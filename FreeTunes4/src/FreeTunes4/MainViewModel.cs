namespace FreeTunes4
{
    /// <summary>
    /// The main window's DataContext. Nothing binds to it.
    /// </summary>
    public class MainViewModel
    {
    }
}
