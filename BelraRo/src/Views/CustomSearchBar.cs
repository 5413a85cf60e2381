using Xamarin.Forms;

namespace BelraRo.Views
{
    /// <summary>
    /// Search bar whose box has rounded corners of the given radius.
    /// </summary>
    public class CustomSearchBar : SearchBar
    {
        public double Radius { get; set; }
    }
}
