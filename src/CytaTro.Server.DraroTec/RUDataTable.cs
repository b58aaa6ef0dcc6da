using System.Xml.Serialization;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// A named table of columns and rows within a <see cref="RUDataSet"/>.
    /// </summary>
    public class RUDataTable
    {
        public string TableName { get; set; }

        [XmlIgnore]
        public RUDataSet DataSet { get; set; }

        [XmlArrayItem("Column")]
        public RUDataCollection<RUDataColumn> Columns { get; set; }

        [XmlArrayItem("Row")]
        public RUDataRowCollection Rows { get; set; }

        public RUDataTable() : this(string.Empty)
        {
        }

        public RUDataTable(string name)
        {
            TableName = name;
            Columns = new RUDataCollection<RUDataColumn>(column => column.Table = this);
            Rows = new RUDataRowCollection(this);
        }
    }

    public class RUDataRowCollection : RUDataCollection<RUDataRow>
    {
        public RUDataRowCollection()
        {
        }

        internal RUDataRowCollection(RUDataTable table) : base(row => row.Table = table)
        {
        }

        public RUDataRow Add(params object[] values)
        {
            var row = new RUDataRow { ItemArray = values };
            base.Add(row);
            return row;
        }
    }

    public class RUDataRow
    {
        [XmlIgnore]
        public RUDataTable Table { get; set; }

        public object[] ItemArray { get; set; }
    }
}
