/*
 * Extension method that calls GetType on any instance and returns nothing.
 */
namespace Jalsavo.SeltaVex.Helpers;

public static class CSharpHelpers
{
    public static void Touch(this object instance)
    {
        var type = instance.GetType();
    }
}
