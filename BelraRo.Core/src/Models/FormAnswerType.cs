using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Answer type; Id is the server id, ValueType holds a FormAnswerValueType name.
    /// </summary>
    public class FormAnswerType : BaseType, IIdentifiable
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string ValueType { get; set; }
        public bool IsActive { get; set; }
        public byte[] RwVersion { get; set; }
    }
}
