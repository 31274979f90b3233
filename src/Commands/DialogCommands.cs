/*
 * Defines the routed UI commands for dialog buttons and navigation. Each command carries localized
 * text from UiStrings, a fixed command name, and this class as its owner type.
 */
using System;
using System.Windows.Input;
using QuadaRo.Update.Properties;

namespace QuadaRo.Update.Commands
{
    public static class DialogCommands
    {
        /// <summary>
        /// This is declared before the command fields because static initializers run in textual
        /// order. If it were placed later, every command would be handed a null owner type.
        /// </summary>
        private static readonly Type ThisType = typeof(DialogCommands);

        public static RoutedUICommand Ok = new(UiStrings.btnOk, "OkCommand", ThisType);

        public static RoutedUICommand Cancel = new(UiStrings.btnCancel, "CancelCommand", ThisType);

        public static RoutedUICommand Close = new(UiStrings.btnClose, "CloseCommand", ThisType);

        public static RoutedUICommand Preferences = new(UiStrings.btnPreferences, "PreferencesCommand", ThisType);

        public static RoutedUICommand Help = new(UiStrings.btnHelp, "HelpCommand", ThisType);

        public static RoutedUICommand NavigateLeft = new(UiStrings.btnLeft, "NavigateLeftCommand", ThisType);

        public static RoutedUICommand NavigateRight = new(UiStrings.btnRight, "NavigateRightCommand", ThisType);

        public static RoutedUICommand MoreInfo = new(UiStrings.btnMoreInfo, "MoreInfoCommand", ThisType);

        public static RoutedUICommand WhatsNew = new(UiStrings.btnWhatsNew, "WhatsNewCommand", ThisType);

        public static RoutedUICommand Download = new(UiStrings.btnDownload, "DownloadCommand", ThisType);
    }
}
