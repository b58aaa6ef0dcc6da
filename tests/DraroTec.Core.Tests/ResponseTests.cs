using System;
using System.Linq;
using CytaTro.Server.DraroTec;
using Xunit;

namespace DraroTec.Core.Tests
{
    public class ResponseTests
    {
        private static ResponseBuilder NewBuilder()
        {
            var builder = new ResponseBuilder { TotalRecords = 2, ComputerName = "srv01", ReturnCode = 3 };
            builder.AddResultTableColumn("Name", "UserName", typeof(string));
            builder.AddResultTableColumn("Logins", "LoginCount", typeof(int), IsStandard: false);
            builder.AddResultTableRow("alice", 4);
            builder.AddResultTableRow(null, 7);
            builder.AddMetadataTableRow("Source", "AD");
            return builder;
        }

        private static object[] MetaRow(RUDataSet data, string key)
        {
            return data.Tables[1].Rows.Select(row => row.ItemArray).Single(items => (string)items[0] == key);
        }

        [Fact]
        public void ResponseDataTravelsWholeInsideAResponse()
        {
            var response = new DraroTecResponse(Guid.NewGuid()) { ResponseState = ResponseStates.State_Success };
            response.ServiceResponses.Add(new DraroTecSingleResponse(response.RequestID) { ResponseData = NewBuilder().GetResponseData() });

            var read = DraroTecResponse.FromXml(response.ToXml());

            Assert.Equal(response.RequestID, read.RequestID);
            RUDataSet data = read.ServiceResponses.Single().ResponseData;
            Assert.Equal("DraroTecResponseData", data.DataSetName);
            RUDataTable result = data.Tables[0];
            Assert.Equal("ResultTableData", result.TableName);
            Assert.Same(data, result.DataSet);
            Assert.Equal(["UserName", "LoginCount"], result.Columns.Select(c => c.ColumnName));
            Assert.Equal(typeof(int), result.Columns[1].DataType);
            Assert.Same(result, result.Columns[1].Table);
            Assert.Equal(new object[] { "alice", 4 }, result.Rows[0].ItemArray);
            Assert.Equal(new object[] { "", 7 }, result.Rows[1].ItemArray);
            Assert.Same(result, result.Rows[1].Table);
            Assert.Equal("MetadataTableData", data.Tables[1].TableName);
            Assert.Equal(new object[] { "ResultTableVisibleColumnList", "UserName", "srv01" }, MetaRow(data, "ResultTableVisibleColumnList"));
            Assert.Equal("2", MetaRow(data, "TotalRecords")[1]);
            Assert.Equal("3", MetaRow(data, "ReturnCode")[1]);
            Assert.Equal("AD", MetaRow(data, "Source")[1]);
        }

        [Fact]
        public void VisibleColumnsAreListedOnceAndMetadataRowsAccumulate()
        {
            var builder = NewBuilder();
            builder.AddVisibleColumns(["LoginCount", "UserName"]);
            builder.AddMetadataTableRow("Source", "LDAP");

            var data = builder.GetResponseData();

            Assert.Equal("LoginCount,UserName", MetaRow(data, "ResultTableVisibleColumnList")[1]);
            Assert.Equal("AD" + Environment.NewLine + "LDAP", builder.GetMetadataTableRow("Source"));
            Assert.Equal("", builder.GetMetadataTableRow("Missing"));
        }

        [Fact]
        public void ExceptionTravelsAsSerializableException()
        {
            Exception thrown;
            try
            {
                throw new InvalidOperationException("outer", new ArgumentException("inner"));
            }
            catch (Exception ex)
            {
                thrown = ex;
            }
            var single = new DraroTecSingleResponse { ResponseErrorInfo = SerializableException.FromException(thrown) };

            var error = DraroTecSingleResponse.FromXml(single.ToXml()).ResponseErrorInfo;
            DraroTecException exception = error.ToException();

            Assert.Equal(typeof(InvalidOperationException).FullName, error.OriginalExceptionTypeName);
            Assert.Equal("outer", exception.Message);
            Assert.Equal("inner", exception.InnerException.Message);
            Assert.Equal(thrown.StackTrace, exception.StackTrace);
            Assert.Null(SerializableException.FromException(null));
        }
    }
}
