using System.Xml.Serialization;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// A named set of data tables that travels as XML inside a response.
    /// </summary>
    public class RUDataSet
    {
        public string DataSetName { get; set; }

        [XmlArrayItem("Table")]
        public RUDataCollection<RUDataTable> Tables { get; set; }

        public RUDataSet() : this(string.Empty)
        {
        }

        public RUDataSet(string name)
        {
            DataSetName = name;
            Tables = new RUDataCollection<RUDataTable>(table => table.DataSet = this);
        }

        /// <summary>
        /// Restores the parent links that XML does not carry.
        /// </summary>
        public void FixReferences()
        {
            foreach (RUDataTable table in Tables)
            {
                table.DataSet = this;
                foreach (RUDataColumn column in table.Columns)
                {
                    column.Table = table;
                }
                foreach (RUDataRow row in table.Rows)
                {
                    row.Table = table;
                }
            }
        }
    }
}
