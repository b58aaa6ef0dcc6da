using System;
using System.Xml.Serialization;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// A column of a <see cref="RUDataTable"/>.
    /// </summary>
    public class RUDataColumn
    {
        public string ColumnName { get; set; }

        public string ColumnDatabaseIdentifier { get; set; }

        [XmlIgnore]
        public Type DataType { get; set; }

        [XmlElement("DataType")]
        public SerializableType SerializableDataType
        {
            get => DataType;
            set => DataType = value;
        }

        public bool AllowDBNull { get; set; } = true;

        public bool IsRequired { get; set; }

        public bool IsVisibleColumn { get; set; }

        [XmlIgnore]
        public RUDataTable Table { get; set; }

        public RUDataColumn()
        {
        }

        public RUDataColumn(string name, Type type) : this(name, name, type, true)
        {
        }

        public RUDataColumn(string name, string databaseIdentifier, Type type, bool isStandard)
        {
            ColumnName = name;
            ColumnDatabaseIdentifier = databaseIdentifier;
            DataType = type;
            IsVisibleColumn = isStandard;
        }
    }
}
