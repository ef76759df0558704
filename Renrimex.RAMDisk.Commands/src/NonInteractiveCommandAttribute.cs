/*
 * Command attribute for commands that may run only immediately and not inside an interactive
 * session.
 */
using System;
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    [PublicAPI, AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false), MetadataAttribute]
    public sealed class NonInteractiveCommandAttribute : CommandAttribute
    {
        public NonInteractiveCommandAttribute(string keyword, string helpText) : base(keyword, helpText)
        {
            // Set after the base constructor, which always leaves ImmediateOnly false.
            ImmediateOnly = true;
        }
    }
}
