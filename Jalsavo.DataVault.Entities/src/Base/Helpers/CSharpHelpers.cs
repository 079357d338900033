namespace Jalsavo.DataVault.Entities.Base.Helpers;

public static class CSharpHelpers
{
    /// <summary>
    ///     This "trick" will ensure that Json.net loads the type library. Otherwise it sometimes fails
    /// </summary>
    public static void Touch(this object instance)
    {
        // Only the call matters; a null instance throws NullReferenceException here.
        var _ = instance.GetType();
    }
}
