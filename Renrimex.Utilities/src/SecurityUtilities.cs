using System.Security.Principal;

namespace Renrimex.Utilities
{
    /// <summary> Facts about the current user </summary>
    public static class SecurityUtilities
    {
        /// <summary> Whether the current user is in the Administrators role </summary>
        public static bool IsAdministrator()
        {
            // Disposing frees the identity's token handle; under UAC an unelevated administrator
            // gets false.
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
