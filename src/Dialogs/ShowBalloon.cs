/*
 * Defines a void callback type that takes one ReportedState argument.
 */
using QuadaRo.Update.Enums;


namespace QuadaRo.Update.Dialogs
{
    public delegate void ShowBalloon(ReportedState state);
}
