using System.Globalization;

namespace Jalsavo.SeltaVex.Helpers
{
    /// <summary>
    /// Provides extension methods for working with <see cref="DateTime"/> and  <see
    /// cref="DateTimeOffset"/> objects.
    /// </summary>
    /// <remarks>This static class contains utility methods to simplify common operations on date and
    /// time values,  such as converting between formats or adjusting time zones.</remarks>
    public static class DateTimeHelper
    {
        /// <summary>
        /// Converts a <see cref="DateTime"/> to a <see cref="DateTimeOffset"/>, preserving the local time zone offset if
        /// the <see cref="DateTime"/> is of kind <see cref="DateTimeKind.Unspecified"/> or <see
        /// cref="DateTimeKind.Local"/>.
        /// </summary>
        /// <remarks>This method is useful for converting <see cref="DateTime"/> values without explicit time
        /// zone information  into <see cref="DateTimeOffset"/> values, which include time zone offset details. If the <see
        /// cref="DateTime.Kind"/>  is already <see cref="DateTimeKind.Utc"/>, the resulting <see cref="DateTimeOffset"/>
        /// will  use the UTC offset. Otherwise, the local time zone offset is applied.</remarks>
        /// <param name="dateTime">The <see cref="DateTime"/> to convert.</param>
        /// <returns>A <see cref="DateTimeOffset"/> representation of the specified <see cref="DateTime"/>.  If the <see
        /// cref="DateTime"/> is of kind <see cref="DateTimeKind.Utc"/>, the  resulting <see cref="DateTimeOffset"/> will
        /// use the UTC offset. Otherwise, the local time zone offset is applied.</returns>
        public static DateTimeOffset ConvertToDateTimeOffset(this DateTime dateTime)
        {
            // Utc gets a zero offset, Local gets the machine's current offset for that time.
            if (dateTime.Kind != DateTimeKind.Unspecified)
                return new DateTimeOffset(dateTime);

            // Unspecified is read as local wall-clock time: 12:00 on a machine at +02:00 becomes
            // 12:00+02:00, i.e. 10:00 UTC.
            return new DateTimeOffset(
                DateTime.SpecifyKind(dateTime, DateTimeKind.Local)
            );
        }

        /// <summary>
        /// Converts the specified <see cref="DateTimeOffset"/> to a string representation in the format "yyyy-MM-dd'T'HH:mm:ssZ",
        /// based on Coordinated Universal Time (UTC).
        /// </summary>
        /// <param name="dateTimeOffset">The <see cref="DateTimeOffset"/> value to format. This is converted to UTC before formatting.</param>
        /// <returns>
        /// A string in the format "yyyy-MM-dd'T'HH:mm:ssZ" representing the UTC date and time.
        /// For example: "2024-11-29T15:00:00Z".
        /// </returns>
        public static string ToUtcString(this DateTimeOffset dateTimeOffset)
        {
            // Converted first so the literal Z is accurate: 15:00 at +02:00 prints as 13:00:00Z.
            // The invariant culture keeps the Gregorian year and the ':' separator.
            return dateTimeOffset.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts the specified <see cref="DateTimeOffset"/> to a string representation 
        /// in the format "yyyy-MM-dd'T'HH:mm:ss.fffZ", based on Coordinated Universal Time (UTC).
        /// </summary>
        /// <param name="dateTimeOffset">The <see cref="DateTimeOffset"/> value to format. This is converted to UTC before formatting.</param>
        /// <returns>
        /// A string in the format "yyyy-MM-dd'T'HH:mm:ss.fffZ" representing the UTC date and time.
        /// For example: "2024-11-29T15:00:00.123Z".
        /// </returns>
        /// <remarks>
        /// This representation ensures compliance with ISO 8601 and UTC standards, including milliseconds for precision.
        /// </remarks>
        public static string ToUtcStringWithMilliseconds(this DateTimeOffset dateTimeOffset)
        {
            // fff truncates rather than rounds, so 123.9 ms prints as .123.
            return dateTimeOffset.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }

    }
}
