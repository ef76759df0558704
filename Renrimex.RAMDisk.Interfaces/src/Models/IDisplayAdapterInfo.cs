/*
 * Identifies one display adapter by its Id and by its vendor, device, revision and sub-vendor and
 * sub-model codes.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    public interface IDisplayAdapterInfo
    {
        int Id { get; }
        uint VendorId { get; }
        uint DeviceId { get; }
        uint RevisionId { get; }
        uint SubVendorId { get; }
        uint SubModelId { get; }
    }
}
