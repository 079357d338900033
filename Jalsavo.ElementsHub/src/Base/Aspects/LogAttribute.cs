/*
 * Method-decorator attributes that time the methods they mark and write the elapsed milliseconds
 * and managed thread id to RLog. Init records the method and whether it returns a Task, and
 * OnEntry starts a stopwatch. For synchronous methods OnExit logs the time, while for
 * Task-returning ones OnTaskContinuation logs once the task finishes, so the time covers the
 * awaited work. An exception is logged with its message in place of the normal timing line. The
 * derived attributes add an entry line or a dump of the call stack before starting the stopwatch.
 */
using System.Diagnostics;
using System.Reflection;
using MethodDecorator.Fody.Interfaces;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.ElementsHub.Base.Aspects;

/// <summary>
/// General-purpose log attribute, logging method execution time, including asynchronous methods.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Module | AttributeTargets.Assembly, AllowMultiple = false)]
class LogAttribute : Attribute, IMethodDecorator
{
    protected Stopwatch Stopwatch { get; set; } = null!;
    protected MethodBase Method { get; set; } = null!;
    protected bool IsAsync { get; set; }

    public void Init(object? instance, MethodBase? method, object?[]? args)
    {
        Method  = method!;
        // Task<T> also counts as async; a constructor is not a MethodInfo, so it falls back to
        // void and is treated as synchronous.
        IsAsync = typeof(Task).IsAssignableFrom((method as MethodInfo)?.ReturnType ?? typeof(void));
    }

    public void OnEntry()
    {
        Stopwatch = Stopwatch.StartNew();
    }

    public void OnExit()
    {
        // An async method returns at its first await, so logging here would time only its
        // synchronous part; its line comes from the task continuation instead.
        if (!IsAsync)
        {
            LogMethodExecution();
        }
    }

    public void OnException(Exception exception)
    {
        LogException(exception);
    }

    private void LogMethodExecution()
    {
        var methodName = Method?.DeclaringType != null ? Method?.DeclaringType.Name + "." + Method.Name : "UnknownMethod";
        
        // Stopwatch is still null if OnEntry never ran, hence the null-conditional calls; the
        // logged time is then empty.
        Stopwatch?.Stop();
        RLog.Info($"{methodName} ({Stopwatch?.Elapsed.TotalMilliseconds}ms, {Environment.CurrentManagedThreadId})");
    }
    
    private void LogException(Exception exception)
    {
        var methodName = Method?.DeclaringType != null ? Method?.DeclaringType.Name + "." + Method.Name : "UnknownMethod";
        
        Stopwatch?.Stop();
        RLog.Info($"Exception {methodName} ({Stopwatch?.Elapsed.TotalMilliseconds}ms, {Environment.CurrentManagedThreadId}): {exception.Message}");
    }

    public void OnTaskContinuation(Task? task)
    {
        // A faulted task logs its first inner exception rather than the AggregateException
        // wrapper, while canceled and successful tasks both take the timing branch.
        task?.ContinueWith((t) =>
                           {
                               if (t is { IsFaulted: true, Exception: not null })
                               {
                                   LogException(t.Exception.InnerException ?? t.Exception);
                               }
                               else
                               {
                                   LogMethodExecution();
                               }
                           },
                           TaskContinuationOptions.ExecuteSynchronously);
    }
}

/// <summary>
/// Log attribute for commands, logging method execution time, including asynchronous methods.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Module | AttributeTargets.Assembly, AllowMultiple = false)]
class LogCommandAttribute : LogAttribute;

/// <summary>
/// Log in-depth attribute, logging method execution time, including asynchronous methods.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Module | AttributeTargets.Assembly, AllowMultiple = false)]
class LogDetailedAttribute : LogAttribute
{
    /// <summary>
    /// Logs an entering line with the same Type.Method name that the exit line uses, then starts
    /// the stopwatch.
    /// </summary>
    public new void OnEntry()
    {
        var methodName = Method?.DeclaringType != null ? Method?.DeclaringType.Name + "." + Method.Name : "UnknownMethod";

        RLog.Info(methodName + ": Entering");
        
        Stopwatch = Stopwatch.StartNew();
    }
}

/// <summary>
/// Log attribute for commands, logging method execution time including asynchronous methods plus including the current stack trace for debugging.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Module | AttributeTargets.Assembly, AllowMultiple = false)]
class LogStacktraceAttribute : LogAttribute
{
    public new void OnEntry()
    {
        // A new StackTrace begins at the frame of this OnEntry, so the first logged entry is
        // OnEntry itself, followed by its callers.
        var stackTrace = new StackTrace();
        
        RLog.Info("Stack trace:");
        foreach (var stackFrame in stackTrace.GetFrames())
        {
            var method = stackFrame.GetMethod();
            RLog.Info($"Method: {method?.Name}, Type: {method?.DeclaringType}");
        }

        Stopwatch = Stopwatch.StartNew();
    }
}
