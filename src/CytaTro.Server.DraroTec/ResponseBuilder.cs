/*
 * Accumulates a query response (column definitions, rows, visible column names, warnings and keyed
 * metadata) and assembles it on demand into an RUDataSet holding a result table and a metadata
 * table. Callers use the Add methods in any order. GetResponseData then reads all of it, plus
 * TotalRecords, ComputerName and ReturnCode. Each call builds a fresh data set, but it also adds
 * columns flagged visible to the shared visible-column list.
 */
using CytaTro.Utils;

using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaTro.Server.DraroTec
{
    public class ResponseBuilder
    {
        public long TotalRecords { get; set; }
        public string ComputerName { get; set; }
        private readonly Dictionary<string, string> metadataTable = new Dictionary<string, string>();
        private readonly List<RUDataColumn> resultTableMetadata;
        private readonly List<object[]> resultTable;
        private readonly List<string> visibleResultColumns;
        private RUDataSet responseDataSet;
        private List<string> responseWarningList;
        private int returnCode;

        public ResponseBuilder()
        {
            // -2 is the value reported as TotalRecords in the metadata table unless a caller sets
            // a count.
            TotalRecords = -2L;

            resultTableMetadata = new List<RUDataColumn>();
            resultTable = new List<object[]>();
            visibleResultColumns = new List<string>();
            responseWarningList = new List<string>();
        }

        public int ReturnCode { get { return returnCode; } set { returnCode = value; } }

        public void AddResultTableColumn(string ColumnName, string ColumnDatabaseIdentifier, Type ColumnType, Boolean IsStandard = true, Boolean IsRequired = false)
        {
            var column = new RUDataColumn(ColumnName, ColumnDatabaseIdentifier, ColumnType, IsStandard);
            column.IsRequired = IsRequired;

            this.AddResultTableColumn(column);
        }

        public void AddResultTableColumn(RUDataColumn ColumnToAdd)
        {
            resultTableMetadata.Add(ColumnToAdd);
        }

        public void AddMetadataTableRow(string key, string value)
        {   //Can be called multiple times
            // An existing key keeps its earlier text and gets the new value on a new line, so
            // adding "a" then "b" yields "a" + NewLine + "b".
            if (metadataTable.ContainsKey(key))
            {
                metadataTable[key] = metadataTable[key] + Environment.NewLine + value ?? "";
            }
            else
            {
                metadataTable.Add(key, value);
            }
        }

        public string GetMetadataTableRow(string key)
        {
            if (metadataTable.ContainsKey(key))
            {
                // Missing keys and stored nulls both come back as an empty string, so callers
                // never get null.
                return metadataTable[key] ?? "";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns database identifiers, not display names, in the order the columns were added.
        /// </summary>
        public List<string> GetResultTableColumns()
        {
            List<string> columnList = new List<string>();
            foreach (RUDataColumn col in resultTableMetadata)
            {
                columnList.Add(col.ColumnDatabaseIdentifier);
            }
            return columnList;
        }

        public void AddResultTableRow(params object[] row)
        {   //Can be called multiple times
            var rowAsList = new List<object>();
            foreach (var item in row)
            {
                // Null cells become empty strings, so a row like (1, null) is stored as [1, ""].
                if (item == null)
                    rowAsList.Add(string.Empty);
                else
                    rowAsList.Add(item);
            }
            resultTable.Add(rowAsList.ToArray());
        }

        public void AddVisibleColumn(string ColumnName)
        {
            // Ignores duplicates, so no column is listed twice.
            if (visibleResultColumns.Contains(ColumnName))
            {
                return;
            }

            visibleResultColumns.Add(ColumnName);
        }

        public void AddVisibleColumns(List<string> ColumnNames)
        {
            foreach (string col in ColumnNames)
            {
                AddVisibleColumn(col);
            }
        }

        public void AddResponseWarning(string warningMessage)
        {   //Can be called multiple times
            // Null, empty or whitespace-only warnings are dropped.
            if (!String.IsNullOrWhiteSpace(warningMessage))
                responseWarningList.Add(warningMessage);
        }

        public List<string> GetResponseWarningList()
        {
            // Returns a copy, whereas GetVisibleColumns hands out the live list.
            return responseWarningList.ToList();
        }

        public List<string> GetVisibleColumns()
        {
            return visibleResultColumns;
        }

        public RUDataSet GetResponseData()
        {
            responseDataSet = new RUDataSet("DraroTecResponseData");

            RUDataTable resultTable = new RUDataTable("ResultTableData");
            responseDataSet.Tables.Add(resultTable); // ResultTableData

            foreach (RUDataColumn col in resultTableMetadata)
            {
                // The output column is named by its database identifier and always marked
                // required, whatever the source column's IsRequired was.
                RUDataColumn newCol = new RUDataColumn(col.ColumnDatabaseIdentifier, col.DataType);
                newCol.AllowDBNull = col.AllowDBNull;
                newCol.IsRequired = true;
                resultTable.Columns.Add(newCol);

                // Must run before the visible list is joined below, or these columns would be
                // missing from ResultTableVisibleColumnList.
                if (col.IsVisibleColumn)
                    AddVisibleColumn(col.ColumnDatabaseIdentifier);

            }

            // this.resultTable is the field of buffered rows; the local resultTable is the output
            // table, filled in buffered order.
            foreach (Object[] rowdata in this.resultTable)
            {
                resultTable.Rows.Add(rowdata);
            }

            RUDataTable metadataTable = new RUDataTable("MetadataTableData");
            responseDataSet.Tables.Add(metadataTable); // MetadataTableData

            RUDataColumn keyColumn = new RUDataColumn("MetaKey", typeof(string));
            metadataTable.Columns.Add(keyColumn);

            RUDataColumn valueColumn = new RUDataColumn("MetaValue", typeof(string));
            metadataTable.Columns.Add(valueColumn);

            RUDataColumn computerNameColumn = new RUDataColumn("ComputerName", typeof(string));
            metadataTable.Columns.Add(computerNameColumn);

            // Three fixed rows come first, then caller metadata; every metadata row carries
            // ComputerName in its third column.
            metadataTable.Rows.Add("ResultTableVisibleColumnList", String.Join(",", visibleResultColumns), ComputerName);
            metadataTable.Rows.Add("TotalRecords", TotalRecords.ToString(), ComputerName);
            metadataTable.Rows.Add("ReturnCode", returnCode.ToString(), ComputerName);

            foreach (KeyValuePair<string, string> kvp in this.metadataTable)
            {
                metadataTable.Rows.Add(kvp.Key, kvp.Value, ComputerName);
            }

            return responseDataSet;
        }
    }
}
