/*
 * Records a hash value together with the algorithm that produced it; Sha256 is the only algorithm
 * defined.
 */
namespace Jalsavo.DataVault.Entities.Base
{
    public enum HashAlgorithms
    {
        Sha256
    }

    public record HashData
    {
        public required HashAlgorithms Algorithm { get; init; }
        public required string Hash { get; init; }
    }
}
