/*
 * Turns an EventLogEntryType into a frozen WPF image of the matching Windows system icon, and can
 * map such an image back. ProvideValue hands back the instance itself, so the converter can be
 * used inline in XAML. Converted images go into a static dictionary shared by all instances, so
 * each entry type's bitmap is created once and the reverse lookup searches that cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Infrastructure;

namespace Renrimex.RAMDisk.ClassicControls
{
    [ValueConversion(typeof(ImageSource), typeof(EventLogEntryType))]
    internal class EventLogEntryTypeToImageConverter
        : MarkupExtension, IValueConverter
    {
        [UsedImplicitly]
        public EventLogEntryTypeToImageConverter()
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Any other input yields null, including a target type that is only a base of
            // ImageSource, such as object.
            if (value == null || !(value is EventLogEntryType)
                || targetType != typeof(ImageSource))
            {
                return null;
            }

            var entryType = (EventLogEntryType)value;

            ImageSource image;
            if (Sources.TryGetValue(entryType, out image))
            {
                return image;
            }

            Icon icon;
            // Audit types reuse the nearest severity icon: FailureAudit shows the warning icon and
            // SuccessAudit the information icon.
            switch (entryType)
            {
                case EventLogEntryType.Error:
                    icon = SystemIcons.Error;
                    break;
                case EventLogEntryType.Warning:
                case EventLogEntryType.FailureAudit:
                    icon = SystemIcons.Warning;
                    break;
                case EventLogEntryType.Information:
                case EventLogEntryType.SuccessAudit:
                    icon = SystemIcons.Information;
                    break;
                default:
                    return null;
            }

            // Each entry type gets its own bitmap, so Warning and FailureAudit produce distinct
            // objects despite sharing an icon, which keeps the reverse lookup unambiguous.
            Sources[entryType] = image = Imaging.CreateBitmapSourceFromHIcon(icon.Handle,
                Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            // Freezing makes the cached image immutable, so one instance can be shared by every
            // binding and read from any thread.
            image.Freeze();

            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value == null || !(value is ImageSource)
                || targetType != typeof(EventLogEntryType))
            {
                return null;
            }

            // Matches by reference, so only images this converter created map back; any other
            // image yields default(EventLogEntryType).
            return Sources.Where(pair => pair.Value == value).Select(pair => pair.Key)
                .SingleOrDefault();
        }

        #region Member Data

        private static readonly Dictionary<EventLogEntryType, ImageSource> Sources =
            new Dictionary<EventLogEntryType, ImageSource>();

        #endregion
    }
}
