using System.Collections.Generic;

namespace Schema;

/// <summary>
/// Represents a metric schema definition with support for multiple naming conventions and XML-specific attributes.
/// </summary>
public record Metric(
    // Core Identity
    string MetricId,
    string Category,
    Dictionary<string, string> Names,          // Key: "json", "exif", "xml", etc. Value: Metric name

    // Metric Definition
    DataTypes DataType,
    string? Parent = null,                     // Parent Metric ID (for XML attributes)
    string? Unit = null,
    int? DecimalPlaces = null,
    string? Range = null,
    string? Format = null,

    // Multi-value Support
    int? ArrayLocation = null,                 // Maps to XML index= attribute

    // XML-specific
    string? MimeType = null,                   // For binary metrics

    // Documentation
    string[]? StandardCompliance = null,
    string? CalculationMethod = null,
    string? Notes = null
);

/// <summary>
/// Represents a versioned metric schema containing a collection of metric definitions.
/// </summary>
public record Schema(
    string Name,
    string Version,
    Metric[] Metrics
);
