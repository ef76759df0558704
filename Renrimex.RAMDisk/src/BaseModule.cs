using System.ComponentModel.Composition;

using Renrimex.RAMDisk.Interfaces.Infrastructure;

using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;

namespace Renrimex.RAMDisk
{
    /// <summary>
    /// The RAMDisk base plugin
    /// </summary>
    [ModuleExport(typeof(BaseModule))]
    public class BaseModule : IModule
    {



        /// <summary>
        /// MEF fills this private property when composing the module, before Prism calls
        /// Initialize.
        /// </summary>
        [Import]
        private ILogManager LogManager { get; set; }

        /// <summary>
        /// Initializes the plugin with all dependent objects already having been imported.
        /// </summary>
        public void Initialize()
        {

            // GetType() names the logger after the runtime type, so subclasses log under their own
            // name.
            var logger = LogManager.GetLogger(GetType());
            logger.Trace("Module initialized");

            
        }

    }
}
