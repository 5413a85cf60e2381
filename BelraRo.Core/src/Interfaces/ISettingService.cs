/*
 * Declares saving a preference by string name and reading one by AppPreferences value.
 */
using BelraRo.Core.Enums;

namespace BelraRo.Core.Interfaces
{
    public interface ISettingService
    {
        void SavePreferences(string name, string value);
        string GetPreferences(AppPreferences setting);
    }
}
