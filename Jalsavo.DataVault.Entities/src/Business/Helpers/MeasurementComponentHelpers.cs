using Jalsavo.DataVault.Entities.Business.Measurements;

namespace Jalsavo.DataVault.Entities.Business.Helpers;

/// <summary> Extension methods for MeasurementComponent </summary>
public static class MeasurementComponentHelpers {
	/// <summary>Creates a copy of the current MeasurementComponent without any file types.</summary>
	/// <param name="component">The current MeasurementComponent.</param>
	/// <returns>A copy of the current MeasurementComponent without components of <see cref="MeasurementTypes.File"/> type.</returns>
	public static MeasurementComponent CloneWithoutFiles(this MeasurementComponent component) 
   {
		// Shallow copy: Components still points at the caller's list, so it is replaced below
		// rather than edited, leaving the original tree unchanged.
		MeasurementComponent copy = component with { };
		if (copy.Components is not null) {
			List<MeasurementComponent> components = new();
			foreach (MeasurementComponent child in copy.Components) {
				// A File or FileReference child is dropped together with its whole subtree.
				if (child.Type != MeasurementTypes.File && child.Type != MeasurementTypes.FileReference) {
					components.Add(CloneWithoutFiles(child));
				}
			}
			copy.Components = components;
		}
		return copy;
	}
}
