/*
 * Supplies fixed hardware data for views to bind to: one system entry, two display adapters, four
 * memory modules and two processors. Each is built once in a field initializer and returned
 * unchanged by its property. The nested item classes build every string from their integer id, so
 * item n reads like "DeviceId n" or "Manufacturer n". The lists are wrapped read-only, so callers
 * cannot add or remove entries.
 */
using System.Collections.Generic;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.ViewModels;
using System.Globalization;

namespace Renrimex.RAMDisk.ClassicControls.Designer
{
    /// <summary>
    /// The attribute keeps code inspection from reporting the type as unused.
    /// </summary>
    [UsedImplicitly]
    public class MockHWInfoViewModel : IHWInfoViewModel
    {
        /// <summary>
        /// Returns the one instance created in the field initializer, so repeated reads give the
        /// same object.
        /// </summary>
        public ISystemInfoViewModel SystemInfo
        {
            get { return _systemInfo; }
        }


        /// <summary>
        /// Returns the same read-only wrapper each time; enumerating it yields ids 0 and 1 in
        /// order.
        /// </summary>
        public IEnumerable<IDisplayAdapterInfoViewModel> DisplayAdapterInfo
        {
            get { return _displayAdapterInfo; }
        }

        public IEnumerable<IMemoryModuleInfoViewModel> MemoryModuleInfo
        {
            get { return _memoryModuleInfo; }
        }

        public IEnumerable<IProcessorInfoViewModel> ProcessorInfo
        {
            get { return _processorInfo; }
        }
        
        // <<<<<<<<<<<<<<<<<<<<<<<<
        // Always Show All
        // >>>>>>>>>>>>>>>>>>>>>>>>

        public bool ShowSystemInfo
        {
            get { return true; }
        }

        public bool ShowDisplayAdapterInfo
        {
            get { return true; }
        }

        public bool ShowMemoryModuleInfo
        {
            get { return true; }
        }

        public bool ShowProcessorInfo
        {
            get { return true; }
        }

        /// <summary>
        /// A single instance shared by every read of SystemInfo.
        /// </summary>
        private readonly ISystemInfoViewModel _systemInfo = new SystemInfoViewModel();

        /// <summary>
        /// The list is typed as the concrete private class so the initializer can call its
        /// constructor. AsReadOnly wraps it, and the wrapper can be assigned to the interface
        /// sequence through IEnumerable covariance.
        /// </summary>
        private readonly IEnumerable<IDisplayAdapterInfoViewModel> _displayAdapterInfo =
            new List<DisplayAdapterInfoViewModel>
            {
                new DisplayAdapterInfoViewModel(0),
                new DisplayAdapterInfoViewModel(1)
            }.AsReadOnly();

        /// <summary>
        /// Four modules with ids 0 through 3; module 2, for example, reports "Manufacturer 2" and
        /// "PartNumber 2".
        /// </summary>
        private readonly IEnumerable<IMemoryModuleInfoViewModel> _memoryModuleInfo =
            new List<MemoryModuleInfoViewModel>
            {
                new MemoryModuleInfoViewModel(0),
                new MemoryModuleInfoViewModel(1),
                new MemoryModuleInfoViewModel(2),
                new MemoryModuleInfoViewModel(3)
            }.AsReadOnly();

        
        /// <summary>
        /// Two processors with ids 0 and 1, in that order.
        /// </summary>
        private readonly IEnumerable<IProcessorInfoViewModel> _processorInfo =
            new List<ProcessorInfoViewModel>
            {
                new ProcessorInfoViewModel(0),
                new ProcessorInfoViewModel(1)
            }.AsReadOnly();
        
        #region Auxillery Classes

        private class SystemInfoViewModel : ISystemInfoViewModel
        {
            [PublicAPI]
            public string SystemId
            {
                // Returns the same fixed identifier string on every read.
                get { return "0C630225-4A1A-4D69-83AA-0D7D449844DF"; }
            }
        }

        private class DisplayAdapterInfoViewModel : IDisplayAdapterInfoViewModel
        {
            /// <summary>
            /// Builds each label by appending the id to the property's name, so id 1 gives
            /// "DeviceId 1", "RevisionId 1" and so on.
            /// </summary>
            public DisplayAdapterInfoViewModel(int id)
            {
                Id = id;
                // Id must be set first because the labels below read the property, not the
                // parameter; before this assignment it would still be 0.
                DeviceId = "DeviceId " + Id;
                RevisionId = "RevisionId " + Id;
                SubModelId = "SubModelId " + Id;
                SubVendorId = "SubVendorId " + Id;
                VendorId = "VendorId " + Id;
            }
            
            [PublicAPI]
            public int Id { get; private set; }

            [PublicAPI]
            public string DeviceId { get; private set; }

            [PublicAPI]
            public string RevisionId { get; private set; }

            [PublicAPI]
            public string SubModelId { get; private set; }

            [PublicAPI]
            public string SubVendorId { get; private set; }

            [PublicAPI]
            public string VendorId { get; private set; }
        }

        private class MemoryModuleInfoViewModel : IMemoryModuleInfoViewModel
        {
            /// <summary>
            /// Unlike the display adapter class, the labels here read the constructor parameter
            /// directly.
            /// </summary>
            public MemoryModuleInfoViewModel(int id)
            {
                Id = id;
                Manufacturer = "Manufacturer " + id;
                PartNumber = "PartNumber " + id;
            }
            
            [PublicAPI]
            public int Id { get; private set; }

            [PublicAPI]
            public string Manufacturer { get; private set; }

            [PublicAPI]
            public string PartNumber { get; private set; }
        }

        private class ProcessorInfoViewModel : IProcessorInfoViewModel
        {
            public ProcessorInfoViewModel(int id)
            {
                Id = id;
                Manufacturer = "Manufacturer " + id;
                // The same placeholder appears twice, so id 1 yields "Name 1 (Code Name 1)". The
                // invariant culture keeps the number's format independent of the current culture.
                Name = string.Format(CultureInfo.InvariantCulture, "Name {0} (Code Name {0})", id);
                Package = "Package " + id;
                Specification = "Specification " + id;
                Stepping = "Stepping " + id;
                Family = "Family " + id;
                Model = "Model " + id;
                SteppingId = "SteppingId " + id;
            }
            
            public int Id { get; private set; }

            public string Manufacturer { get; private set; }

            public string Name { get; private set; }

            public string Package { get; private set; }

            public string Specification { get; private set; }

            public string Stepping { get; private set; }

            public string SteppingId { get; private set; }

            public string Model { get; private set; }

            public string Family { get; private set; }
        }
        #endregion
    }
}
