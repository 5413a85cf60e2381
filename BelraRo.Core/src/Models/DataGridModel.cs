/*
 * One grid row held as fifteen string cells in fixed properties Column0 through Column14; a row
 * filled with fewer values leaves the rest null.
 */
namespace BelraRo.Core.Models
{
    public class DataGridModel
    {
        public DataGridModel()
        {
        }

        /// <summary>
        /// Numbering starts at zero, so Column14 is the fifteenth and last cell.
        /// </summary>
        public string Column0 { get; set; }

        public string Column1 { get; set; }

        public string Column2 { get; set; }

        public string Column3 { get; set; }

        public string Column4 { get; set; }

        public string Column5 { get; set; }

        public string Column6 { get; set; }

        public string Column7 { get; set; }

        public string Column8 { get; set; }

        public string Column9 { get; set; }

        public string Column10 { get; set; }

        public string Column11 { get; set; }

        public string Column12 { get; set; }

        public string Column13 { get; set; }
        public string Column14 { get; set; }
    }
}
