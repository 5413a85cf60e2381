/*
 * Holds one menu entry: its title, icon, margin around the icon, the command it runs and an apps
 * flag.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace BelraRo.Models
{
    public class MenuItemModel
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public ICommand Command { get; set; }
        public Thickness IconMargin { get; set; }
        public bool IsApps { get; set; }
    }
}
