/*
 * Declares an event handler delegate whose subscribers return an awaitable Task.
 */
namespace Jalsavo.SeltaVex.Events;

public delegate Task AsyncEventHandler(object sender, EventArgs args);
