/*
 * Resolves a text key to a string, either alone, with one argument or with an argument array.
 */
namespace Jalsavo.SeltaVex.Services.Localization;

public interface ILocalizationService
{
    string GetStringFromKey(string key);
    string GetStringFromKey(string key, object argument);
    string GetStringFromKey(string key, object[] arguments);
}
