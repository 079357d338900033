/*
 * Helpers for background and polling work. WaitForCondition polls a condition on a timer until it
 * holds or a timeout passes. The RunInThread overloads start a dedicated Thread and report its
 * outcome through a TaskCompletionSource, so callers get an awaitable task that finishes with the
 * result or the thrown exception.
 */
namespace Jalsavo.SeltaVex.Helpers;

public static class AsyncHelper
{
    public static void RunAndForget(this Task task)
    {
        task.ConfigureAwait(false); // Suppress warnings, fire and forget
    }

    /// <summary>
    /// Returns false as soon as the condition holds and true once the timeout passes without it.
    /// The check runs before each delay, so a zero timeout returns true without calling the
    /// condition.
    /// </summary>
    public static async Task<bool> WaitForCondition(Func<bool> condition, TimeSpan checkInterval, TimeSpan timeout)
    {
        DateTime startTime = DateTime.UtcNow;
        while (DateTime.UtcNow - startTime < timeout)
        {
            if (condition())
            {
                return false;
            }
            await Task.Delay(checkInterval);
        }
        return true;
    }

    public static Task RunInThread(Action action)
    {
        var tcs = new TaskCompletionSource<object?>();

        // Any exception from action becomes the returned task's fault instead of ending the
        // process on this thread.
        var thread = new Thread(() =>
        {
            try
            {
                action();
                tcs.SetResult(null);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });
        thread.Start();
        return tcs.Task;
    }


    public static Task<T?> RunInThread<T>(Func<Task<T?>> func)
    {
        var tcs = new TaskCompletionSource<T?>();

        // The async lambda becomes an async void delegate. The thread ends at the first incomplete
        // await, the rest runs wherever the awaited task resumes, and tcs still gets the result or
        // the exception.
        var thread = new Thread(async () =>
        {
            try
            {
                var result = await func();
                tcs.SetResult(result);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });
        thread.Start();
        return tcs.Task;
    }


    public static Task<T?> RunInThread<T>(Func<T?> func)
    {
        var tcs = new TaskCompletionSource<T?>();

        var thread = new Thread(() =>
        {
            try
            {
                var result = func();
                tcs.SetResult(result);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });
        thread.Start();
        return tcs.Task;
    }


    public static Task RunInThread(Func<Task> func)
    {
        var tcs = new TaskCompletionSource();

        var thread = new Thread(async () =>
        {
            try
            {
                await func();
                tcs.SetResult();
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });
        thread.Start();
        return tcs.Task;
    }
}
