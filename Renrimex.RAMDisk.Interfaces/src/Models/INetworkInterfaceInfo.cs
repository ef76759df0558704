/*
 * Reports a primary network MAC address plus a list of others.
 */
using System.Collections.Generic;

namespace Renrimex.RAMDisk.Interfaces.Models
{
    public interface INetworkInterfaceInfo
    {
        string MACAddress { get; }
        List<string> otherMacAddresses { get; }
    }
}
