using System.Reflection;

namespace Jalsavo.DataVault.Entities.Helpers;

public static class RecordHelper
{
    /// <summary>
    /// Builds a new TOut and copies every property whose name also exists on TIn; TOut needs a
    /// public parameterless constructor.
    /// </summary>
    public static TOut CopyRecord<TIn, TOut>(TIn input)
        where TIn : class
        where TOut : class
    {
        if (input == null) return null;

        // Create a new instance of TOut
        var output = Activator.CreateInstance<TOut>();

        // Get the properties of TIn and TOut
        var inProps = typeof(TIn).GetProperties();
        var outProps = typeof(TOut).GetProperties();

        // Copy values from input to output based on the intersection of property names
        foreach (var inputProperty in inProps)
        {
            var outputProperty = outProps.FirstOrDefault(p => p.Name == inputProperty.Name);
            if (outputProperty != null && outputProperty.CanWrite)
            {
                // Values are assigned as they are, so reference-typed properties end up shared
                // between input and output.
                outputProperty.SetValue(output, inputProperty.GetValue(input));
            }
        }

        return output;
    }

    /// <summary>
    /// Overwrites self's writable properties with same-named values from other, including nulls,
    /// and returns self for chaining.
    /// </summary>
    public static TSelf Apply<TSelf, TOther>(this TSelf self, TOther other)
        where TSelf : class
        where TOther : class
    {
        // Null check
        if (other == null) return self;

        // Get the properties of current record and other record
        var selfProps = typeof(TSelf).GetProperties();
        var otherProps = typeof(TOther).GetProperties();

        // Copy values from otherRecord to currentRecord based on the intersection of property names
        foreach (var selfProperty in selfProps)
        {
            var otherProperty = otherProps.FirstOrDefault(p => p.Name == selfProperty.Name);
            // Only CanWrite on self is checked; a type mismatch makes SetValue throw.
            if (otherProperty != null && selfProperty.CanWrite)
            {
                var value = otherProperty.GetValue(other);
                selfProperty.SetValue(self, value);
            }
        }

        return self;
    }
}
