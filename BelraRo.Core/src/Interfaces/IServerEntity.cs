/*
 * Declares a read-write int ServerId, a key separate from the Id of IIdentifiable.
 */
namespace BelraRo.Core.Interfaces
{
    public interface IServerEntity
    {
        int ServerId { get; set; }
    }
}
