/*
 * Declares stepwise data upgrades named by version pairs, from 0 to 1 through 4 to 5, each as a
 * separate task.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Helpers
{
    public interface IDatabaseUpgradeHelper
    {
        Task UpdateFormSubmissionDataFrom0to1();
        Task UpdateFormSubmissionDataFrom1to2();
        Task UpdateSyncSettingsDataFrom2to3();

        Task UpdateFormSubmissionAnswerDataFrom3to4();

        Task UpdateFormSubmissionAnswerDataFrom4to5();
    }
}
