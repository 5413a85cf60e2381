/*
 * Extends IIdentifiable, so every publishable type carries both an int Id and a published flag.
 */
namespace BelraRo.Core.Interfaces
{
    public interface IPublishable : IIdentifiable
    {
        bool IsPublished { get; set; }
    }
}
