namespace Renrimex.RAMDisk.Interfaces.Models
{
    using System.Collections.ObjectModel;

    /// <summary>
    ///     A live, read-only view of the startup modes available.
    /// </summary>
    public class StartupModeCollection : ReadOnlyObservableCollection<StartupMode>
    {
        /// <summary>
        /// Changes to list show through, but callers cannot add or remove items through this view.
        /// </summary>
        public StartupModeCollection(ObservableCollection<StartupMode> list) : base(list)
        {
        }
    }
}
