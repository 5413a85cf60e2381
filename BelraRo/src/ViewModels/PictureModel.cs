/*
 * Holds a picture's path along with an id and a published flag; the editor returns it as its
 * result.
 */
using Newtonsoft.Json;
using BelraRo.Core.Interfaces;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class PictureModel : IPublishable, IIdentifiable
    {
        public string Path { get; set; }
        public int Id { get; set; }
        public bool IsPublished { get; set; }
    }
}
