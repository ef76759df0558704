namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System.Collections.ObjectModel;

    /// <summary>
    ///     A live, read-only view of the save modes available.
    /// </summary>
    public class SaveModeCollection : ReadOnlyObservableCollection<SaveMode>
    {
        /// <summary>
        /// Changes to list show through, but callers cannot add or remove items.
        /// </summary>
        public SaveModeCollection(ObservableCollection<SaveMode> list) : base(list)
        {
        }
    }
}
