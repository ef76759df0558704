/*
 * Exports IBranding via MEF, passing injected settings to the base and identifying this assembly
 * and namespace.
 */
using System.ComponentModel.Composition;
using System.Reflection;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk.App
{
    [Export(typeof(IBranding))]
    class Branding : AppBrandingBase
    {

        [ImportingConstructor]
        public Branding(IApplicationSettings applicationSettings) : base(applicationSettings)
        {
        }

        protected override Assembly AppAssembly => Assembly.GetExecutingAssembly();

        /// <summary>
        /// Taken from the runtime type, so a subclass reports its own namespace.
        /// </summary>
        protected override string AppNamespace => GetType().Namespace;
    }
}
