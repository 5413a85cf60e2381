using BelraRo.Core.Models;

namespace BelraRo.ViewModels
{
    /// <summary>
    /// One row of the table-list picker; Item holds the picked row as JSON.
    /// </summary>
    public class TableListSelectedModel
    {
        public int Id { get; set; }
        public string Result { get; set; }
        public FormSubmissionQuestion Question { get; set; }
        public string Item { get; set; }
        public string Type { get; set; }
        public string TableName { get; set; }
        public bool IsSelected { get; set; }
    }
}
