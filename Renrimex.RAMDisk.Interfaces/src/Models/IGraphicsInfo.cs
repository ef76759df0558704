/*
 * Reports a primary graphics card serial number plus a list of others.
 */
using System.Collections.Generic;

namespace Renrimex.RAMDisk.Interfaces.Models
{
    public interface IGraphicsInfo
    {
        string graphicsCardSerialNumber { get; }
        List<string> otherGraphicsCardSerialNumbers { get; }
    }
}
