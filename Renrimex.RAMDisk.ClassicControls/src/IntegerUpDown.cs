/*
 * Derives from the Xceed toolkit IntegerUpDown and turns a range failure during text parsing into
 * the bound that was violated.
 */
using System;

namespace Renrimex.RAMDisk.ClassicControls
{
    internal class IntegerUpDown : Xceed.Wpf.Toolkit.IntegerUpDown
    {
        protected override int? ConvertTextToValue(string text)
        {
            try
            {
                return base.ConvertTextToValue(text);
            }
            catch (ArgumentOutOfRangeException exception)
            {
                // When the base reports that Maximum was exceeded, the entry is clamped to Maximum
                // itself instead of failing.
                if (exception.ParamName == "Maximum")
                {
                    return Maximum;
                }

                if (exception.ParamName == "Minimum")
                {
                    return Minimum;
                }

                // Any other ArgumentOutOfRangeException is rethrown with its original stack trace.
                throw;
            }
        }
    }
}
