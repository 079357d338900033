/*
 * Contract for entities that carry an identifier, a version number and a source identifier.
 */
using System;

namespace Jalsavo.DataVault.Entities.Base
{
    public interface IIdentifiable
    {
        string? Identifier { get; set; }
        int? Version { get; set; }
        string? SourceIdentifier { get; set; }
    }
}
