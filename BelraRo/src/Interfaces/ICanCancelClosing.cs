/*
 * Contract for deciding asynchronously whether closing may proceed, plus cancel title and
 * visibility flags.
 */
using System.Threading.Tasks;

namespace BelraRo.Interfaces
{
    public interface ICanCancelClosing
    {
        public string CancelTitle { get; }

        Task<bool> CanClose();

        public bool IsModalPopping { get; }

        public bool IsHideCancel { get; }
    }
}
