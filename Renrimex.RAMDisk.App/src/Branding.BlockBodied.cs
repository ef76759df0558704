/*
 * Exports this class to MEF as the IBranding implementation, passing imported application settings
 * to the base class and identifying the app by this assembly and namespace.
 */
using Renrimex.RAMDisk.Interfaces.Models;
using System.ComponentModel.Composition;
using System.Reflection;

namespace Renrimex.RAMDisk.App
{
    [Export(typeof(IBranding))]
    class Branding : AppBrandingBase
    {
        [ImportingConstructor]
        public Branding(IApplicationSettings applicationSettings)
            : base(applicationSettings)
        {
        }

        protected override Assembly AppAssembly
        {
            get { return Assembly.GetExecutingAssembly(); }
        }

        protected override string AppNamespace
        {
            // GetType() reports the runtime type, so a subclass would report its own namespace.
            get { return this.GetType().Namespace; }
        }
    }
}
