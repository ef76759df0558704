/*
 * Ways of saving disk contents: not at all, on stop, or in the background.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    public enum SaveMode
    {
        DoNotSave = 0,
        SaveOnStop = 1,
        SaveInBackground = 2
    }
}
