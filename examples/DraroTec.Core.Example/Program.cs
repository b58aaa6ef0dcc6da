// The library in use: a request, a response, a settings listing, the client name mapper,
// the localhost check and, given an update-server URL template as argument, an update check.
using System;
using System.IO;
using System.Threading;
using CytaTro.Server.DraroTec;
using CytaTro.Server.DraroTec.Helper;
using CytaTro.Server.DraroTec.Helpers;
using CytaTro.UpdateHandling;

var request = new DraroTecRequest { ManagementModuleID = "UserManagement", RequestCommand = "ResetPassword", GatewayPassword = "gateway-secret" };
request.RequestArguments.Add("UserName", "alice");
request.AddSensitiveRequestArgument("NewSecret", "s3cr3t");
Console.WriteLine("Request log line: " + request);
Console.WriteLine("Request XML:\n" + request.ToXml());

var builder = new ResponseBuilder { ComputerName = Environment.MachineName, TotalRecords = 2 };
builder.AddResultTableColumn("User", "UserName", typeof(string));
builder.AddResultTableColumn("Logins", "LoginCount", typeof(int));
builder.AddResultTableRow("alice", 4);
builder.AddResultTableRow("bob", 7);
var response = new DraroTecResponse(request.RequestID) { ResponseState = ResponseStates.State_Success };
response.ServiceResponses.Add(new DraroTecSingleResponse(request.RequestID) { ResponseData = builder.GetResponseData() });
foreach (RUDataTable table in DraroTecResponse.FromXml(response.ToXml()).ServiceResponses[0].ResponseData.Tables)
{
    Console.WriteLine($"\n{table.TableName}:");
    foreach (RUDataRow row in table.Rows)
    {
        Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
    }
}

Console.WriteLine("\nSettings:\n" + new ExampleSettings());

Console.WriteLine("DradaVik_Windows -> " + SecureGatewayClientSoftwareMapper.Map("DradaVik_Windows"));
Console.WriteLine("OpenSSH_9.6 -> " + SecureGatewayClientSoftwareMapper.Map("OpenSSH_9.6"));
Console.WriteLine("'.' is this machine: " + NetworkHelper.DestinationIsLocalhost([], "."));
Console.WriteLine("'server.example.invalid' is this machine: " + NetworkHelper.DestinationIsLocalhost([], "server.example.invalid"));

if (args.Length > 0)
{
    var updates = new UpdateManager(new Version(26, 3, 1000, 0), args[0], args[0]);
    var done = new ManualResetEventSlim();
    updates.UpdateAvailable += (sender, e) => { Console.WriteLine($"Update available: {VelneVia.GetVersionDisplayString(e.VersionInfo)} at {e.VersionInfo.DownloadUrlMsi}"); done.Set(); };
    updates.UpdateNotAvailable += (sender, e) => { Console.WriteLine("No update available"); done.Set(); };
    updates.CheckForUpdate(true, false, 0);
    done.Wait(TimeSpan.FromSeconds(30));
}

// The caller's part of the settings: where they are loaded from, saved to and applied.
class ExampleSettings : BradeVanConfigBase
{
    public override void Load() { }
    public override void Save() => File.WriteAllText(Path.Combine(Path.GetTempPath(), "drarotec-settings.xml"), ToXml());
    public override void Apply() { }
}
