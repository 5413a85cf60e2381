/*
 * Declares a view model contract exposing one read-write Form property.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces
{
    public interface IFormViewModel
    {
        Form Form { get;set; }
    }
}
