/*
 * Keeps feature definitions in a dictionary keyed by name and serves them to feature management. A
 * feature counts as enabled when its definition lists any filter, and SetEnabled switches it
 * between a single AlwaysOn filter and none.
 */
using Microsoft.FeatureManagement;

namespace Jalsavo.SeltaVex.Services.FeatureFlags.Providers
{
    public class InMemoryFeatureDefinitionProvider : IExtendedFeatureDefinitionProvider
    {
        private const string _alwaysOnEnablerName = "AlwaysOn";

        private readonly Dictionary<string, FeatureDefinition> _definitions;

        public InMemoryFeatureDefinitionProvider(IEnumerable<string> features)
        {
            // Only the name is set here. A duplicate name in features makes ToDictionary throw,
            // and lookups are case-sensitive.
            _definitions = features.ToDictionary(
                f => f,
                f => new FeatureDefinition { Name = f });
        }

        public void SetEnabled(string featureName, bool enabled)
        {
            // Unknown names are added, so calling SetEnabled also registers a feature.
            if (!_definitions.TryGetValue(featureName, out var definition))
            {
                definition = new FeatureDefinition
                {
                    Name = featureName,
                    EnabledFor = [] // Start with no filters
                };
                _definitions[featureName] = definition;
            }

            // Update the filters
            if (enabled)
            {
                definition.EnabledFor = [
                    new FeatureFilterConfiguration { Name = _alwaysOnEnablerName }
                ];
            }
            else
            {
                definition.EnabledFor = [];
            }
        }

        /// <summary>
        /// False for names that were never registered.
        /// </summary>
        public bool IsEnabled(string featureName) =>
            _definitions.TryGetValue(featureName, out var d)
            && d.EnabledFor.Any();

        public IAsyncEnumerable<FeatureDefinition> GetAllFeatureDefinitionsAsync() =>
            _definitions.Values.ToAsyncEnumerable();

        public Task<FeatureDefinition> GetFeatureDefinitionAsync(string featureName)
        {
            // For an unknown name, definition stays null and the task completes with null.
            _definitions.TryGetValue(featureName, out var definition);
            return Task.FromResult(definition);
        }

        public IEnumerable<string> FeatureNames => _definitions.Keys;
    }
}
