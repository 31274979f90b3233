/*
 * Parameterless callback used to signal that the service has loaded.
 */
namespace QuadaRo.Update.Model;

public delegate void SignalServiceLoaded();
