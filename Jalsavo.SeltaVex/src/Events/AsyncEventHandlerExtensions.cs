namespace Jalsavo.SeltaVex.Events;

public static class AsyncEventHandlerExtensions
{
    /// <summary>
    /// Calls every subscriber in turn and awaits each before the next.
    /// </summary>
    public static async Task InvokeAsync(this AsyncEventHandler handler, object sender)
    {
        foreach (var subscriber in handler.GetInvocationList().Cast<AsyncEventHandler>())
        {
            await subscriber(sender, EventArgs.Empty);
        }
    }
}
