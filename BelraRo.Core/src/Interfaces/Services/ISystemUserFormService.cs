/*
 * Declares one void method that syncs system user forms from the mothership.
 */
namespace BelraRo.Core.Interfaces.Services
{
    public interface ISystemUserFormService
    {
        void SyncSystemUserFormsFromMothership();

    }
}
