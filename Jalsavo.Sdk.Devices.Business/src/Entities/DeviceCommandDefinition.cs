namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>
/// A command or measurement trigger a device publishes, with the parameters it reads.
/// </summary>
public record DeviceCommandDefinition
{
    public required string Identifier { get; init; }
    public required string Title { get; init; }
    public string? Category { get; init; }
    public List<DeviceCommandParameterDefinition> Parameters { get; init; } = [];
}

public record DeviceCommandParameterDefinition
{
    public required string Key { get; init; }
    public DeviceCommandParameterTypes Type { get; init; }
    public string? Description { get; init; }
}

/// <summary>
/// A parameter value handed to a command or measurement.
/// </summary>
public record DeviceCommandParameter
{
    public required string Key { get; init; }
    public object? Value { get; init; }
}

public enum DeviceCommandParameterTypes
{
    Boolean,
    StringSelect,
    Number,
    CsvNumArray,
    Array
}
