/*
 * Abstraction for looking up a localized value by string key.
 */
namespace MiteVel.Common.Framework
{
    public interface ILocalizedResourceProvider
    {
        object GetValue(string key);
    }
}
