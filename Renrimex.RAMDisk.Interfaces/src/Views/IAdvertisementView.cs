namespace Renrimex.RAMDisk.Interfaces.Views
{
    /// <summary>
    ///     The advertisement window; creating it shows it.
    /// </summary>
    public interface IAdvertisementView
    {
    }
}
