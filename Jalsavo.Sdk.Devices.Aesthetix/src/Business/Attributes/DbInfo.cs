namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Attributes;

/// <summary>
/// Custom Attribute to identify the location of the setting in the database. Allows the device to be interrogated for its
/// settings and have a POCO container generated on the fly. Can be reused as this allows a different mapping for specialist
/// config
/// </summary>
/// <param name="dbLocationId">The unique id of the database config node </param>
/// <param name="dbLocationName">The human readable name of the database config node</param>
[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
public sealed class DbInfo: Attribute
{
    private readonly string _dbLocationId;
    private readonly string _dbLocationName;
    private readonly bool _isMetaData;
    private readonly string[]? _hierarchicalContainers;

    /// <summary>
    /// Leaves HierarchicalContainers null, so readers must handle null as well as an empty array.
    /// </summary>
    public DbInfo(string dbLocationId, string dbLocationName)
    {
        _dbLocationId = dbLocationId;
        _dbLocationName = dbLocationName;
    }

    /// <summary>
    /// A call with only two arguments binds to the two-argument constructor, not this one, so an
    /// empty array here arises only from an explicit empty list.
    /// </summary>
    public DbInfo(string dbLocationId, string dbLocationName,
        params string[] hierarchicalContainers)
    {
        _dbLocationId = dbLocationId;
        _dbLocationName = dbLocationName;
        _hierarchicalContainers = hierarchicalContainers;
    }

    /// <summary>
    /// The other constructors leave IsMetaData false; only this one can set it.
    /// </summary>
    public DbInfo(string dbLocationId, string dbLocationName,
        bool isMetaData,
        params string[] hierarchicalContainers)
    {
        _dbLocationId = dbLocationId;
        _dbLocationName = dbLocationName;
        _isMetaData = isMetaData;
        _hierarchicalContainers = hierarchicalContainers;
    }

    /// <summary>
    /// An immutable value is one the measurement meta holds, so it counts as meta data; the group
    /// is the one container the value hangs under.
    /// </summary>
    public DbInfo(string dbLocationId, string dbLocationName,
        bool isImmutable = false,
        string? group = null)
    {
        _dbLocationId = dbLocationId;
        _dbLocationName = dbLocationName;
        _isMetaData = isImmutable;
        _hierarchicalContainers = group is null ? null : [group];
    }

    public string DbLocationId => _dbLocationId;

    public string DbLocationName => _dbLocationName;

    public bool IsMetaData => _isMetaData;
    
    /// <summary>
    /// Exposes the stored array itself, so changes made through it show up on the attribute.
    /// </summary>
    public string[]? HierarchicalContainers => _hierarchicalContainers;
}
