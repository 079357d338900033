/*
 * Declares a service that queries, toggles and lists named feature flags, plus an extended
 * Microsoft.FeatureManagement definition provider with the same three operations.
 */
using Microsoft.FeatureManagement;

namespace Jalsavo.SeltaVex.Services.FeatureFlags;

public interface IFeatureFlagService
{
    bool IsEnabled(string featureName);

    void SetEnabled(string featureName, bool enabled);

    IEnumerable<string> GetFeatures();
}

public interface IExtendedFeatureDefinitionProvider : IFeatureDefinitionProvider
{
    void SetEnabled(string featureName, bool enabled);

    bool IsEnabled(string featureName);

    IEnumerable<string> FeatureNames { get; }
};
