/*
 * Two one-way WPF value converters that turn an update item action or a recommendation type into
 * localized display text from UiStrings. Each casts the bound value to its enum and maps the known
 * members to resource strings. Any other value falls back to the enum member name. Converting back
 * is not supported and throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using QuadaRo.Update.Enums;

namespace QuadaRo.Update.Converters
{
    public class EnumPatchItemActionStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing a null bound value throws here instead of reaching the default branch.
            switch ((UpdateItemAction)value)
            {
                case UpdateItemAction.CancelDownload: return Properties.UiStrings.btnCancel;
                // A Remove action is shown with the rollback label.
                case UpdateItemAction.Remove: return Properties.UiStrings.btnRollback;
                case UpdateItemAction.RetryDownload: return Properties.UiStrings.btnRetry;
                case UpdateItemAction.Apply: return Properties.UiStrings.btnApply;
                case UpdateItemAction.Download: return Properties.UiStrings.btnDownload;
                case UpdateItemAction.Unavailable: return Properties.UiStrings.btnUnavailable;
                // Only values outside the six named members reach this branch. For example, 6 cast
                // to the enum makes GetName return null.
                default: return Enum.GetName(typeof(UpdateItemAction), value);
            }
        }

        /// <summary>
        /// Converting back always throws, so this converter suits only one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class RecommendTypeToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var recommendationType = (RecommendationType)value;
            if (recommendationType == RecommendationType.Alpha)
            {
                // With no arguments, string.Format returns the resource text, but any braces in it
                // are still parsed as format items.
                return string.Format(Properties.UiStrings.StrAlpha);
            }
            if (recommendationType == RecommendationType.Beta)
            {
                return string.Format(Properties.UiStrings.StrBeta);
            }
            if (recommendationType == RecommendationType.Critical)
            {
                return string.Format(Properties.UiStrings.StrCritical);
            }
            if (recommendationType == RecommendationType.None)
            {
                    return string.Format(Properties.UiStrings.StrNone);
            }
            if (recommendationType == RecommendationType.Recommended)
            {
                return string.Format(Properties.UiStrings.StrRecommended);
            }
            // This is reached only for undefined values, such as 5, for which GetName returns
            // null.
            return Enum.GetName(typeof(RecommendationType), value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
