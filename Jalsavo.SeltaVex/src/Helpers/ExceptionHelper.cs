using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Jalsavo.SeltaVex.Helpers
{
    /// <summary>
    /// Provides helper methods for validating arguments and throwing exceptions.
    /// </summary>
    /// <remarks>The <see cref="ExceptionHelper"/> class includes methods for enforcing non-null
    /// constraints on arguments,  automatically capturing caller context to include in exception messages.</remarks>
    public static class ExceptionHelper
    {
        /// <summary>
        /// Throws an exception of the specified type if the specified value is <see langword="null"/>.
        /// </summary>
        /// <remarks>This method is an extension method and can be called on any object reference.  It
        /// simplifies null-check logic by encapsulating the exception-throwing behavior,  improving code readability and
        /// maintainability.</remarks>
        /// <typeparam name="TException">The type of exception to throw. Must derive from <see cref="Exception"/>.</typeparam>
        /// <param name="value">The value to check for <see langword="null"/>.</param>
        /// <param name="message">An optional message to include in the exception. If not provided,  a default message is generated
        /// indicating the parameter name and the caller method name.</param>
        /// <param name="paramName">An optional parameter name to include in the default exception message.  This is automatically captured
        /// using the caller's syntax if not explicitly provided.</param>
        /// <param name="callerMethodName">An optional parameter name to include in the default exception message.  This is automatically captured
        /// using the caller's info.</param>
        /// <exception cref="TException">Thrown if <paramref name="value"/> is <see langword="null"/>.</exception>
        public static void ThrowIfNull<TException>(
            [NotNull] this object? value,
            string? message = null,
            [CallerArgumentExpression(nameof(value))] string? paramName = null,
            [CallerMemberName] string? callerMethodName = null)
            where TException : Exception
        {
            // TException needs a public constructor taking one string; otherwise Activator throws
            // MissingMethodException instead of TException.
            if (value == null)
            {
                // Default text, e.g. user.ThrowIfNull<InvalidOperationException>() inside Save
                // gives "'user' cannot be null (called from: Save).".
                var exceptionMessage = message ?? $"'{paramName}' cannot be null (called from: {callerMethodName}).";
                throw (TException)Activator.CreateInstance(typeof(TException), exceptionMessage)!;
            }
        }

        /// <summary>
        /// Throws an exception of the specified type if the provided value is <see langword="null"/>.
        /// </summary>
        /// <remarks>This method is an extension method and can be used to enforce null checks on values,
        /// throwing a custom exception if the value is <see langword="null"/>.</remarks>
        /// <typeparam name="TException">The type of exception to throw. Must derive from <see cref="Exception"/>.</typeparam>
        /// <param name="value">The value to check for <see langword="null"/>.</param>
        /// <param name="message">An optional message to include in the exception. If not provided, a default message is generated using the
        /// parameter name and caller information.</param>
        /// <param name="paramName">The name of the parameter being checked. This is automatically captured using the caller's expression.</param>
        /// <param name="callerMethodName">The name of the method calling this method. This is automatically captured using the caller's member name.</param>
        /// <returns>The original <paramref name="value"/> if it is not <see langword="null"/>.</returns>
        /// <exception cref="TException">Thrown if <paramref name="value"/> is <see langword="null"/>.</exception>
        public static TValue ThrowIfNull<TException, TValue>(
                [NotNull] this TValue? value,
                string? message = null,
                [CallerArgumentExpression(nameof(value))] string? paramName = null,
                [CallerMemberName] string? callerMethodName = null)
                where TException : Exception
        {
            // For a non-nullable value type TValue the check never fires; a Nullable<T> argument
            // is checked as usual.
            if (value == null)
            {
                var exceptionMessage = message ?? $"'{paramName}' cannot be null (called from: {callerMethodName}).";
                throw (TException)Activator.CreateInstance(typeof(TException), exceptionMessage)!;
            }

            // Returning the same value allows inline use such as x =
            // arg.ThrowIfNull<ArgumentException, Foo>(); both type arguments are needed because
            // TException cannot be inferred.
            return value;
        }



        /// <summary>
        /// Throws an <see cref="ArgumentException"/> if the specified parameter is null.
        /// </summary>
        /// <param name="value">The parameter to validate.</param>
        /// <param name="message">An optional custom message to include in the exception. If not provided, a default message is generated.</param>
        /// <param name="paramName">The name of the parameter being checked. This is automatically captured using the caller's expression.</param>
        /// <param name="callerMethodName">The name of the method calling this method. This is automatically captured using the caller's member name.</param>
        /// <exception cref="ArgumentException">Thrown if <paramref name="value"/> is null.</exception>
        public static void ThrowIfNull(
                [NotNull] this object? value,
                string? message = null,
                [CallerArgumentExpression(nameof(value))] string? paramName = null,
                [CallerMemberName] string? callerMethodName = null)
        {
            // Throws ArgumentException, not ArgumentNullException; ParamName is the caller's
            // expression, so a.B.ThrowIfNull() reports "a.B".
            if (value == null)
            {
                throw new ArgumentException(
                    message ?? $"'{paramName}' cannot be null (called from: {callerMethodName}).",
                    paramName);
            }
        }
    }
}
