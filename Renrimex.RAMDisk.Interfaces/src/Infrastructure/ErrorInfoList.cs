/*
 * A list of validation errors, with an Add overload that builds each ErrorInfo from its key and
 * message.
 */
namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    using System.Collections.Generic;

    public class ErrorInfoList : List<ErrorInfo>
    {
        public void Add(string key, string message)
        {
            Add(new ErrorInfo(key, message));
        }
    }
}
