/*
 * One dashboard tile: name, display text, sort order and Xamarin.Forms colours, plus badge and
 * visibility fields that both SQLite and JSON serialization skip. BadgeSize grows with the number
 * of digits in BadgeCount, and BadgeBorder is derived from it.
 */
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace BelraRo.Core.Models
{
    public class DashboardTile
    {
        public int DashboardTileId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int SortOrder { get; set; }
        public string ActiveInd { get; set; }
        public string Description { get; set; }
        public Color FrameBackColor { get; set; }
        public Color DisplayNameColor { get; set; }
        public Color DescriptionColor { get; set; }

        [Ignore, JsonIgnore]
        public int BadgeCount { get; set; }

        [Ignore, JsonIgnore]
        public bool BadgeVisibility { get; set; }

        [Ignore, JsonIgnore]
        public bool TileVisibility { get; set; }

        [Ignore, JsonIgnore]
        public double BadgeSize
        {
            get
            {
                // Digits are counted on the string form: 7 or 42 gives 26, 150 gives 30, 1500
                // gives 36.
                if (BadgeCount.ToString().Length == 3)
                    return 30;

                if (BadgeCount.ToString().Length > 3)
                    return 36;

                return 26;
            }
        }

        /// <summary>
        /// The cast applies before the division, so this is integer half the size: 26 gives 13, 30
        /// gives 15, 36 gives 18.
        /// </summary>
        [Ignore, JsonIgnore]
        public int BadgeBorder => (int) BadgeSize / 2;
    }
}
