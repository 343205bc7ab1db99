namespace Ralbevel.ApplicationAssembly
{
    using System;
    using System.Windows.Media;

    /// <summary>
    /// One row of the subscription dialog's feature list. ElementId tells the rows apart: the
    /// row's buttons carry it as Uid.
    /// </summary>
    public class ListBoxSubscriptionItem
    {
        public ListBoxSubscriptionItem()
        {
            ElementId = Guid.NewGuid();
        }

        public Guid ElementId { get; private set; }

        public int ID { get; set; }

        public string Text { get; set; }

        public Brush TextColor { get; set; }

        public bool IsButtonOpenVisible { get; set; }

        public bool IsButtonCreateVisible { get; set; }

        public bool IsButtonCancelVisible { get; set; }

        public bool IsButtonReactivateVisible { get; set; }
    }
}
