/*
 * Carries the outcome of an add or edit step: a status, the model, and optional image bytes and an
 * extra table-list selection.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Enums;
using BelraRo.ViewModels;

namespace BelraRo.Models
{
    public class AddEditResult<T>
        where T : IIdentifiable
    {
        /// <summary>
        /// The status starts as Cancelled, so a result that is never filled in reads as cancelled.
        /// </summary>
        public AddEditResult()
        {
            Status = AddEditResultStatus.Cancelled;
        }

        public AddEditResultStatus Status { get; set; }

        public T Model { get; set; }

        public byte[] ImageData { get; set; }
        public TableListSelectedModel Extra { get; set; }
    }
}
