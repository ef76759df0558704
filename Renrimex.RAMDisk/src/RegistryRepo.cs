/*
 * Base for registry-backed repositories. It opens one registry service for a key path, holds it
 * and disposes it, and offers helpers that convert file paths to and from the \??\ form.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Renrimex.RAMDisk.Interfaces.Infrastructure;

namespace Renrimex.RAMDisk
{
    internal abstract class RegistryRepo
    {
        private IRegistryService _registry;

        protected RegistryRepo(IApplicationServices applicationServices, string keyPath)
        {
            RegistryService = applicationServices.GetRegistryService(keyPath);
        }

        /// <summary>
        /// Assigning a different service disposes the old one and assigning the same one does
        /// nothing, so a second Dispose, with the field already null, is a no-op.
        /// </summary>
        protected IRegistryService RegistryService
        {
            get { return _registry; }
            private set
            {
                if (value == _registry)
                {
                    return;
                }
                if (_registry != null)
                {
                    _registry.Dispose();
                }
                _registry = value;
            }
        }

        protected static string ToAbsPath(string filePath)
        {
            // Relative paths resolve against the current directory, so "img.img" in C:\data
            // becomes \??\C:\data\img.img.
            return "\\??\\" + Path.GetFullPath(filePath);
        }

        protected static string FromAbsPath(string absPath)
        {
            // Strips one leading \??\, \\?\ or \\.\ prefix; other strings pass through unchanged.
            return Regex.Replace(absPath, @"^\\[?\\][.?]\\", "");
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                RegistryService = null;
            }
        }
    }
}
