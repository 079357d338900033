/*
 * Abstract record base that supplies settable identifier, version and source identifier properties
 * to derived entity records.
 */
using System;

namespace Jalsavo.DataVault.Entities.Base
{
    public abstract record Identifiable : IIdentifiable
    {
        public string? Identifier { get; set; }
        public int? Version { get; set; }
        public string? SourceIdentifier { get; set; }
    }
}
