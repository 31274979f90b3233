/*
 * Supplies the tray balloon's fixed colours as read-only properties: a white-to-pale-blue gradient
 * from top to bottom, and navy text.
 */
using System.Windows.Media;

namespace QuadaRo.Update.Dialogs
{
    /// <summary>
    /// The tray balloon's colours.
    /// </summary>
    public static class ColorProxy
    {
        public static Color TrayBalloonPathGradientStopUp => Color.FromRgb(0xFF, 0xFF, 0xFF);

        public static Color TrayBalloonPathGradientStopBottom => Color.FromRgb(0xD6, 0xE4, 0xF5);

        public static Brush TrayBalloonTextBlockForeground => Brushes.Navy;
    }
}
