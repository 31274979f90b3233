/*
 * Callback that receives a message path string and returns nothing.
 */
using QuadaRo.Update.Services;

namespace QuadaRo.Update.Model;

public delegate void CheckForUpdateforRebase(string msgPath);
