/*
 * Packs the calendar and clock fields of a DateTimeOffset into decimals whose digits read
 * yyyyMMddHHmmssfff, using the fields in the value's own offset.
 */
using System;

namespace Jalsavo.DataVault.Entities.Helpers;

public static class DateTimeHelper
{
    public static decimal ToNumeric(this DateTimeOffset dt)
    {
        decimal dateValue = dt.Year * 10000000000000m + dt.Month * 100000000000m + dt.Day * 1000000000m;
        decimal timeValue = dt.Hour * 10000000m + dt.Minute * 100000m + dt.Second * 1000m + dt.Millisecond;

        return dateValue + timeValue;
    }

    public static decimal ToNumericDate(this DateTimeOffset dt)
    {
        return dt.Year * 10000000000000m + dt.Month * 100000000000m + dt.Day * 1000000000m;
    }

    public static decimal ToNumericTime(this DateTimeOffset dt)
    {
        // Example: 13:45:30.250 gives 130000000 + 4500000 + 30000 + 250 = 134530250.
        return dt.Hour * 10000000m + dt.Minute * 100000m + dt.Second * 1000m + dt.Millisecond;
    }
}
