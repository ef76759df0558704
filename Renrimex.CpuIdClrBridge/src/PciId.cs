/*
 * Holds the five PCI identifiers of a display adapter, as returned by
 * CpuId.ReadDisplayAdapterPciId, each stored exactly as passed in.
 */
namespace Renrimex.CpuIdClrBridge
{
    public class PciId
    {
        /// <summary>
        /// Internal, so only this assembly can create instances; the private setters mean no code
        /// outside this class can change the values afterwards.
        /// </summary>
        internal PciId(uint vendorId, uint deviceId, uint revisionId, uint subVendorId, uint subModelId)
        {
            VendorId = vendorId;
            DeviceId = deviceId;
            RevisionId = revisionId;
            SubVendorId = subVendorId;
            SubModelId = subModelId;
        }

        public uint VendorId { get; private set; }
        public uint DeviceId { get; private set; }
        public uint RevisionId { get; private set; }
        public uint SubVendorId { get; private set; }
        public uint SubModelId { get; private set; }
    }
}
