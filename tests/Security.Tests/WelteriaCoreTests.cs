using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using WELTERIA.Core;
using WELTERIA.Core.Configuration;
using WELTERIA.Core.Text.Json;
using WELTERIA.Ext.EInvoice.Attache;
using Xunit;

namespace Security.Tests
{
    public class WelteriaCoreTests
    {
        [Fact]
        public void JsonParseSerializeAndMapRoundTrip()
        {
            const string text = "{\"WorkspaceOrgId\":\"org \\\"1\\\"\",\"CompanyRefId\":null,\"InvoiceRefId\":\"INV-7\",\"WebhookAppId\":\"hook\",\"WebhookEvents\":[\"Submitted\",true,12.50],\"CompanyInfo\":{\"Name\":\"Acme\",\"name\":\"dup\"},\"InvoicePayload\":{\"Lines\":[]}}";

            var value = new JsonParser(text).ReadValue();
            Assert.Equal(text, value.SerializeToString());
            Assert.Equal("Acme", ((JsonString)((JsonObject)value).GetValueOrDefault("companyinfo").MapTo<JsonObject>().GetValueOrDefault("NAME")).Value);

            var payload = value.MapTo<AttacheEInvoice.SubmitDocumentPayload>();
            Assert.Equal("org \"1\"", payload.WorkspaceOrgId);
            Assert.Null(payload.CompanyRefId);
            Assert.Equal(12.50m, (decimal)(JsonNumber)((JsonArray)payload.WebhookEvents).Last());
            Assert.Equal(text, payload.ToJsonValue().SerializeToString());
        }

        [Theory]
        [InlineData("{} {}")]
        [InlineData("")]
        [InlineData("https://example.test/signin")]
        public void JsonParserRejectsMalformedText(string text)
        {
            Assert.Throws<JsonParserException>(() => new JsonParser(text).ReadValue());
        }

        [Fact]
        public void ConfigMergesEnvironmentThenAppSettingsThenArguments()
        {
            var prefix = "WelteriaTest" + Guid.NewGuid().ToString("N");
            Environment.SetEnvironmentVariable(prefix + ".A", "env");
            Environment.SetEnvironmentVariable(prefix + ".B", "env");
            Environment.SetEnvironmentVariable(prefix + ".Dir", "/srv/welteria");
            try
            {
                var config = AppConfig.CreateBuilder()
                    .MergeWith(new EnvironmentVariablesConfigReader().Read())
                    .MergeWith(new NameValueCollectionConfigReader(new NameValueCollection { { prefix + ".B", "appconfig" }, { prefix + ".C", "appconfig" }, { "WELTERIA.LogFilepath", "%" + prefix + ".Dir%/log.txt" } }).Read())
                    .MergeWith(new ProgramArgumentsConfigReader(new[] { "-" + prefix + ".C=args", "ignored" }).Read())
                    .Build();

                Assert.True(config.TryGetValue(prefix.ToLowerInvariant() + ".a", out var a));
                Assert.Equal("env", a);
                Assert.Equal("appconfig", config.GetExpandedValueOrDefault(prefix + ".B", null));
                Assert.Equal("args", config.GetExpandedValueOrDefault(prefix + ".C", null));
                Assert.Equal("/srv/welteria/log.txt", config.GetLogFilepathOrDefault("default.txt"));
                Assert.Equal("NFO+WRN+ERR", config.GetLogFileTypesOrDefault("NFO+WRN+ERR"));
            }
            finally
            {
                Environment.SetEnvironmentVariable(prefix + ".A", null);
                Environment.SetEnvironmentVariable(prefix + ".B", null);
                Environment.SetEnvironmentVariable(prefix + ".Dir", null);
            }
        }

        [Fact]
        public void FileLoggerWritesDatedFileWithChosenTypesOnly()
        {
            var folder = Path.Combine(Path.GetTempPath(), "WelteriaLogTest-" + Guid.NewGuid().ToString("N"));
            try
            {
                var log = new Log();
                log.AddLogger(new WELTERIA.Core.Loggers.FileLogger.Factory().Create(Path.Combine(folder, "Log-{0:yyyyMMdd}.txt") + ">NFO+ERR"));
                var subLog = log.CreateSubLog("Service").CreateSubLog<WelteriaCoreTests>();
                subLog.Debug("debug line");
                subLog.Info("info line");
                subLog.Warning("warning line");
                subLog.Exception("failed", new InvalidOperationException("boom"));
                log.Dispose();
                log.Error("after dispose");

                var lines = File.ReadAllLines(Path.Combine(folder, $"Log-{DateTime.Now:yyyyMMdd}.txt"));
                Assert.Equal(2, lines.Length);
                Assert.EndsWith(" [NFO] [Service/WelteriaCoreTests] info line", lines[0]);
                Assert.EndsWith(" [ERR] [Service/WelteriaCoreTests] failed: boom", lines[1]);
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
