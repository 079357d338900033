using Microsoft.AspNetCore.Mvc;
using Jalsavo.SeltaVex.Helpers;

namespace Jalsavo.ElementsHub.Business.Errors;

/// <summary>
/// Specialisation of <see cref="NotFoundObjectResult"/>
/// </summary>
public class ApiNotFound : NotFoundObjectResult
{
    /// <summary>
    /// Error code
    /// </summary>
    public string ErrorCode { get; }

    /// <summary>
    /// Initializes an instance of <see cref="ApiNotFound"/>
    /// </summary>
    /// <param name="errorCode">Error code</param>
    /// <param name="value">The value to be formatted in the entity body.</param>
    public ApiNotFound(ErrorCodes errorCode, object value) : base(value)
    {
        // Stores only the number that ErrorHelpers extracts from the enum name.
        this.ErrorCode = ErrorHelpers.ExtractErrorNumber(errorCode.ToString());
        // Only string bodies get the code prefix. Other objects are sent unchanged.
        if (value?.GetType() == typeof(string))
        {
            // Text that already starts with the code is left alone. For example, code 7 with "Not
            // connected" gives "7: Not connected".
            if (!(value.ToString()?.StartsWith(this.ErrorCode) ?? true))
            {
                this.Value = $"{this.ErrorCode}: {value}";
            }
        }
    }

    /// <summary>
    /// Initializes an instance of <see cref="ApiNotFound"/>
    /// </summary>
    /// <param name="errorCode">Error code</param>
    /// <param name="value">The value to be formatted in the entity body.</param>
    public ApiNotFound(string errorCode, object value) : base(value)
    {
        // The code is used exactly as passed, with no extraction.
        this.ErrorCode = errorCode;
        if (value?.GetType() == typeof(string))
        {
            if (!(value.ToString()?.StartsWith(this.ErrorCode) ?? true))
            {
                this.Value = $"{this.ErrorCode}: {value}";
            }
        }
    }
}
