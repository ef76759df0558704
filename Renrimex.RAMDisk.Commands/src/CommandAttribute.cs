/*
 * Attribute that marks a class as a command, giving its keyword, help text and flags;
 * MetadataAttribute makes MEF expose these properties as export metadata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    [PublicAPI, AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false), MetadataAttribute]
    public class CommandAttribute : Attribute, ICommandData
    {
        /// <summary>
        /// Yields only the keyword; names added by CommandAliasAttribute are merged in by
        /// CommandBase.
        /// </summary>
        public IEnumerable<string> Aliases
        {
            get
            {
                yield return Keyword;
            }
        }

        public string Keyword
        {
            get;
            private set;
        }

        public string HelpText
        {
            get;
            private set;
        }

        public bool Internal
        {
            get;
            private set;
        }

        /// <summary>
        /// The setter is protected so the derived attributes can switch this flag on after the base
        /// constructor has run.
        /// </summary>
        public bool InteractiveOnly
        {
            get;
            protected set;
        }

        public bool ImmediateOnly
        {
            get;
            protected set;
        }

        /// <summary>
        /// With help text supplied, the command is public, meaning Internal is false.
        /// </summary>
        public CommandAttribute(string keyword, string helpText)
        {
            Keyword = keyword;
            HelpText = helpText;
            Internal = false;
            InteractiveOnly = false;
            ImmediateOnly = false;
        }

        /// <summary>
        /// With only a keyword, the command is internal and its help text is empty.
        /// </summary>
        public CommandAttribute(string keyword)
        {
            Keyword = keyword;
            HelpText = "";
            Internal = true;
            InteractiveOnly = false;
            ImmediateOnly = false;
        }
    }
}
