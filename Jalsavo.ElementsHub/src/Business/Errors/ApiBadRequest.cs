using Microsoft.AspNetCore.Mvc;
using Jalsavo.SeltaVex.Helpers;

namespace Jalsavo.ElementsHub.Business.Errors;

/// <summary>
/// Specialisation of <see cref="BadRequestObjectResult"/>
/// </summary>
public class ApiBadRequest : BadRequestObjectResult
{
    /// <summary>
    /// Error code
    /// </summary>
    public string ErrorCode { get; }

    /// <summary>
    /// Initializes an instance of <see cref="ApiBadRequest"/>
    /// </summary>
    /// <param name="errorCode">Error code</param>
    /// <param name="value">The value to be formatted in the entity body.</param>
    public ApiBadRequest(ErrorCodes errorCode, object value) : base(value)
    {
        // Stores only the number that ErrorHelpers extracts from the enum name, not the full enum
        // name.
        this.ErrorCode = ErrorHelpers.ExtractErrorNumber(errorCode.ToString());

        // Only string bodies get the code prefix. Other objects are sent unchanged.
        if (value?.GetType() == typeof(string))
        {
            // Text that already starts with the code is left alone, so no double prefix. For
            // example, code 42 with "Device busy" gives "42: Device busy".
            if (!(value.ToString()?.StartsWith(this.ErrorCode) ?? true))
            {
                this.Value = $"{this.ErrorCode}: {value}";
            }
        }
    }

    /// <summary>
    /// Initializes an instance of <see cref="ApiBadRequest"/>
    /// </summary>
    /// <param name="errorCode">Error code</param>
    /// <param name="value">The value to be formatted in the entity body.</param>
    public ApiBadRequest(string errorCode, object value) : base(value)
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
