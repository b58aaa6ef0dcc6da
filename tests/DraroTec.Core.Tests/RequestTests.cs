using CytaTro.Server.DraroTec;
using Xunit;

namespace DraroTec.Core.Tests
{
    public class RequestTests
    {
        private static DraroTecRequest NewRequest()
        {
            var request = new DraroTecRequest
            {
                ManagementModuleID = "UserManagement",
                RequestCommand = "ListUsers",
                GatewayPassword = "gateway-secret",
                DestinationPassword = "destination-secret",
            };
            request.RequestArguments.Add("Filter", "a*");
            request.RequestArguments.Add("UserPassword", "user-secret");
            request.RequestArguments.Add("DocumentContent", "document");
            request.RequestArguments.Add("YubiKey_Secret", "yubi");
            request.RequestArguments.Add("LockdownAllowPasswordsInWebPage", "true");
            request.AddSensitiveRequestArgument("Token", "token-secret");
            return request;
        }

        [Fact]
        public void RequestTravelsAsXmlWithoutPasswordsAndIsSanitizedForLogs()
        {
            var request = NewRequest();

            string xml = request.ToXml();
            Assert.DoesNotContain("gateway-secret", xml);
            Assert.DoesNotContain("destination-secret", xml);
            Assert.Contains("<GatewayPassword>(stripped_away)</GatewayPassword>", xml);

            var read = DraroTecRequest.FromXml(xml);
            Assert.Equal(request.RequestID, read.RequestID);
            Assert.Equal("ListUsers", read.RequestCommand);
            Assert.Equal("token-secret", read.RequestArguments["Token"]);
            Assert.Equal(["Token"], read.SensitiveRequestArgumentKeys);

            var clone = DraroTecRequest.Clone(request, sanitize: true);
            Assert.Equal(DraroTecRequest.HiddenText, clone.GatewayPassword);
            Assert.Equal(DraroTecRequest.HiddenText, clone.DestinationPassword);
            Assert.Equal("a*", clone.RequestArguments["Filter"]);
            foreach (var key in new[] { "UserPassword", "DocumentContent", "YubiKey_Secret", "Token" })
            {
                Assert.Equal(DraroTecRequest.HiddenText, clone.RequestArguments[key]);
            }
            Assert.Equal("true", clone.RequestArguments["LockdownAllowPasswordsInWebPage"]);
            Assert.Equal("token-secret", request.RequestArguments["Token"]);

            string line = request.ToString();
            Assert.Contains("RequestCommand: ListUsers | ", line);
            Assert.Contains("Token: [hidden]", line);
            Assert.DoesNotContain("secret", line);
        }

        [Fact]
        public void CloneWithoutSanitizeKeepsSecrets()
        {
            var request = NewRequest();
            request.EndpointVerb = "get";
            request.FailoverHosts = "a;b";
            request.ForceDestinationHost = "b";
            request.ClientTimeoutInMs = 5000;
            var clone = DraroTecRequest.Clone(request);

            Assert.Equal("gateway-secret", clone.GatewayPassword);
            Assert.Equal("token-secret", clone.RequestArguments["Token"]);
            Assert.Equal(("get", "a;b", "b", 5000), (clone.EndpointVerb, clone.FailoverHosts, clone.ForceDestinationHost, clone.ClientTimeoutInMs));
        }

        [Fact]
        public void StripReplacesEveryOccurrenceOfTheTagOnly()
        {
            string stripped = DraroTecRequest.Strip("<A>1</A><B>2</B><A></A>", "A");

            Assert.Equal("<A>(stripped_away)</A><B>2</B><A>(stripped_away)</A>", stripped);
        }

        [Fact]
        public void LogLineTruncatesLongArgumentValues()
        {
            var request = new DraroTecRequest();
            request.RequestArguments.Add("Query", new string('x', 300));

            string line = request.ToString();

            Assert.Contains("Query: " + new string('x', 250) + "... }", line);
            Assert.Null(DraroTecRequest.Truncate(null, 5));
        }
    }
}
