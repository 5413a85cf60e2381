/*
 * Declares a read-write int Id; IRepository constrains several of its generic methods to this
 * interface.
 */
namespace BelraRo.Core.Interfaces
{
    public interface IIdentifiable
    {
        int Id { get; set; }
    }
}
