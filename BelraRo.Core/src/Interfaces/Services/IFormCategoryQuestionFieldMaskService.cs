/*
 * Service interface with no members, so any class can implement it.
 */
namespace BelraRo.Core.Interfaces.Services
{
    public interface IFormCategoryQuestionFieldMaskService
    {
    }
}
