namespace FreeTunes4
{
    /// <summary>
    /// Base of the list view models in FreeTunes4.cs: change notices through SetProperty and
    /// OnPropertyChanged, as ViewModelBase gives them.
    /// </summary>
    class ObservableObject : ViewModel.ViewModelBase
    {
    }

    /// <summary>
    /// One entry of MediaListViewModel's list.
    /// </summary>
    interface IMediaItem
    {
    }
}
