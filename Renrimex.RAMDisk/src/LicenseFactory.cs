/*
 * Exported through MEF as ILicenseFactory, so callers get License objects without constructing
 * them directly. Each method builds a new License from the shared application services: with no
 * source, from a file path, or from raw bytes.
 */
using System;
using System.ComponentModel.Composition;

using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk
{
	[Export(typeof(ILicenseFactory))]
	public class LicenseFactory : ILicenseFactory
	{
		[ImportingConstructor]
		public LicenseFactory(IApplicationServices applicationServices)
		{
			_applicationServices = applicationServices;
		}

		public ILicense CreateDefaultLicenseObject()
		{
			return new License(_applicationServices);
		}

		public ILicense CreateLicenseObjectForFile(String path)
		{
			return new License(_applicationServices, path);
		}

		public ILicense CreateLicenseObjectForBytes(Byte[] data)
		{
			return new License(_applicationServices, data);
		}

		readonly IApplicationServices _applicationServices;
	}
}
