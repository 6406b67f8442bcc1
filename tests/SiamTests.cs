/*
 * Exercises the SIAM framework through a test adapter whose constructor clears every registered
 * handler. Each test registers handlers on the static service events, sends GET, PUT or EXEC
 * documents built with Doc, Values and Method, and checks the return code and the response items.
 * Managed state is set by writing a registry value under StateKey, which the constructor deletes
 * first. The logger tests read the log file and a policy key. Handlers and registry keys are
 * process-wide, so every test depends on that reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using com.hp.siam.attributes;
using com.hp.siam.core;
using com.hp.siam.core.Properties;
using com.hp.siam.logging;
using com.hp.siam.models;
using Microsoft.Win32;
using Xunit;

// The adapter's attributes, its events and the registry are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.hp.siam.Tests
{
    [SiamProvider(CorrelationID: "TestCorrelator", Version: "2.1", ID: "SW_I20_TestCorrelator_Adapter", Description: "Test adapter", Publisher: "Test publisher")]
    public class TestAdapter : SiamSingletonService
    {
        /// <summary>
        /// The events are static, so handlers left by an earlier test would fire here; removing
        /// them in the constructor gives each test an empty set.
        /// </summary>
        public TestAdapter() { RemoveAllRegistrations(); }
        public void Unregister() { RemoveAllRegistrations(); }
        /// <summary>
        /// Pass-throughs to the service's static entry points, each returning the numeric
        /// disposition code.
        /// </summary>
        public static int Get(string xml, out string response) { return getImpl(xml, out response); }
        public static int Put(string xml, out string response) { return putImpl(xml, out response); }
        public static int Exec(string xml, out string response) { return execImpl(xml, out response); }
    }

    /// <summary>
    /// These lack CorrelationID, Version, ID or the whole attribute in turn, and constructing any
    /// of them throws MissingFieldException.
    /// </summary>
    [SiamProvider(Version: "1", ID: "id")] public class NoCorrelationAdapter : SiamSingletonService { }
    [SiamProvider(CorrelationID: "c", ID: "id")] public class NoVersionAdapter : SiamSingletonService { }
    [SiamProvider(CorrelationID: "c", Version: "1")] public class NoIdAdapter : SiamSingletonService { }
    public class UndecoratedAdapter : SiamSingletonService { }

    public class SiamTests
    {
        const string StateKey = @"SOFTWARE\HP\SIAM\SCCM\TestCorrelator";
        const string PolicyKey = @"Software\Policies\HP\" + Settings.PolicySubkeyName;

        /// <summary>
        /// Field initializers run before the constructor body, so the adapter has already cleared
        /// the handlers by the time the state key is deleted.
        /// </summary>
        readonly TestAdapter adapter = new TestAdapter();
        string response;

        public SiamTests()
        {
            // With false, the delete does nothing when the key is absent; either way no state from
            // an earlier test survives and State starts at 0.
            Registry.LocalMachine.DeleteSubKeyTree(StateKey, false);
        }

        /// <summary>
        /// rootAttributes must begin with a space; Doc("get", "&lt;x/&gt;") yields an si:get root
        /// that declares the si prefix for Constants.SIAM_NAMESPACE and wraps &lt;x/&gt;.
        /// </summary>
        static string Doc(string root, string body, string rootAttributes = "")
        {
            return "<si:" + root + " xmlns:si='" + Constants.SIAM_NAMESPACE + "'" + rootAttributes + ">" + body + "</si:" + root + ">";
        }

        static string Values(params string[] items)
        {
            return "<si:values>" + string.Concat(items) + "</si:values>";
        }

        static string Method(string name, string parameter = "", string value = "")
        {
            // The value goes in CDATA, so a whole PUT document or text with & and < can be passed
            // as a parameter without escaping; the parameter name and value default to empty.
            return "<si:method name='" + name + "'><si:params><si:param name='" + parameter + "'><![CDATA[" + value + "]]></si:param></si:params></si:method>";
        }

        /// <summary>The response's items (values or methods), in order.</summary>
        static List<XmlElement> Items(string response)
        {
            var doc = new XmlDocument();
            doc.LoadXml(response);
            // Selects every element that carries both name and code attributes, in document order,
            // whatever the response's element names are.
            return doc.SelectNodes("//*[@name and @code]").Cast<XmlElement>().ToList();
        }

        static void SetState(object value)
        {
            // SetValue picks the registry kind from the object's type: an int is stored as a DWORD
            // and a string as a string.
            using (var key = Registry.LocalMachine.CreateSubKey(StateKey)) key.SetValue("Managed", value);
        }

        [Fact]
        public void ProviderProbesComeFromTheAttributeAndMissingFieldsThrow()
        {
            Assert.Equal("SW_I20_TestCorrelator_Adapter", adapter.ID);
            Assert.Equal("Test adapter", adapter.Description);
            Assert.Equal("Test publisher", adapter.Publisher);
            Assert.Equal("TestCorrelator", adapter.CorrelationID);

            Assert.Throws<MissingFieldException>(() => new NoCorrelationAdapter());
            Assert.Throws<MissingFieldException>(() => new NoVersionAdapter());
            Assert.Throws<MissingFieldException>(() => new NoIdAdapter());
            Assert.Throws<MissingFieldException>(() => new UndecoratedAdapter());
        }

        [Fact]
        public void GetAnswersVendorItemsFromTheHandlerAndAtItemsFromTheDescriptor()
        {
            List<SiamDirective> request = null;
            SiamSingletonService.OnGetMethodCalled += (s, e) =>
            {
                request = e.Request;
                e.Response = SiamGetResponse.New();
                // The value holds & and < and the info holds quotes, to check that the response
                // escapes them and they read back unchanged.
                foreach (SiamGet get in e.Request) e.Response.responses.Add(new SiamGetItemResponse() { Name = get.Name, Value = "v-" + get.Name + " & <v>", Info = "\"" + get.Name + "\"" });
            };

            int rc = TestAdapter.Get(Doc("get", Values("<si:value name='Color' maxLength='16'/>", "<si:value name='@Version'/>", "<si:value name='@id'/>", "<si:value name='@nothing'/>")), out response);

            Assert.Equal(0, rc);
            // Only Color reaches the handler; the framework answers the three @ items itself.
            Assert.Equal(new[] { "Color" }, request.Cast<SiamGet>().Select(g => g.Name));
            Assert.Equal(16, ((SiamGet)request[0]).MaxValueLength);
            var items = Items(response);
            Assert.Equal(new[] { "Color", "@Version", "@id", "@nothing" }, items.Select(i => i.GetAttribute("name")));
            // @Version and @id are answered from the provider attribute with code 0; @nothing is
            // unknown and gets code 1 with empty text.
            Assert.Equal(new[] { "0", "0", "0", "1" }, items.Select(i => i.GetAttribute("code")));
            Assert.Equal(new[] { "v-Color & <v>", "2.1", "SW_I20_TestCorrelator_Adapter", "" }, items.Select(i => i.InnerText));
            Assert.Equal("\"Color\"", items[0].GetAttribute("info"));
        }

        [Fact]
        public void PutHandsVendorItemsToTheHandlerAndRefusesAtItems()
        {
            List<SiamPut> request = null;
            SiamSingletonService.OnPutMethodCalled += (s, e) =>
            {
                request = e.Request.Cast<SiamPut>().ToList();
                e.Response = SiamPutResponse.New();
                foreach (SiamPut put in e.Request) e.Response.responses.Add(new SiamPutItemResponse() { Name = put.Name, Info = "stored " + put.Value });
            };

            // withPassword='doc' on the root applies to Color, while Size carries its own
            // password; the @Version item is expected to be refused.
            int rc = TestAdapter.Put(Doc("put", Values("<si:value name='Color' interpretAs='string'>blue &amp; &lt;green&gt;</si:value>", "<si:value name='Size' withPassword='own'>large</si:value>", "<si:value name='@Version'>9</si:value>"), " withPassword='doc'"), out response);

            Assert.Equal(0, rc);
            Assert.Equal(new[] { "Color=blue & <green>", "Size=large" }, request.Select(p => p.Name + "=" + p.Value));
            Assert.Equal("string", request[0].InterpretAs);
            // An item's own password takes precedence over the document's.
            Assert.Equal(new[] { "doc", "own" }, request.Select(p => p.Password));
            var items = Items(response);
            Assert.Equal(new[] { "Color", "Size", "@Version" }, items.Select(i => i.GetAttribute("name")));
            // The refused @ item comes back with code 1 and no info, after the handler's items.
            Assert.Equal(new[] { "stored blue & <green>", "stored large", "" }, items.Select(i => i.GetAttribute("info")));
            Assert.Equal("1", items[2].GetAttribute("code"));
        }

        [Fact]
        public void ExecRunsVendorMethodsAndTheManagedModeAndPolicyMethods()
        {
            string policy = Doc("put", Values("<si:value name='Shape'>round</si:value>", "<si:value name='Size'>large</si:value>"));
            List<SiamExec> vendor = null;
            List<SiamDirective> policyPuts = null;
            var toggles = new List<SiamToggleManagedModeArgs>();
            SiamSingletonService.OnExecMethodCalled += (s, e) =>
            {
                vendor = e.Request.Cast<SiamExec>().ToList();
                e.Response = SiamExecResponse.New();
                foreach (SiamExec exec in vendor) e.Response.responses.Add(new SiamExecResponseMethodItem() { Method = exec.Method, Info = exec.Parameters[0].Value, Parameters = exec.Parameters });
            };
            SiamSingletonService.OnPutMethodCalled += (s, e) => policyPuts = e.Request;
            SiamSingletonService.OnEnterManagedMode += (s, e) => toggles.Add(e);
            SiamSingletonService.OnExitManagedMode += (s, e) => toggles.Add(e);
            // Starting from 8, entering managed mode is expected to give 9, and exiting to give 8
            // again.
            SetState(8);

            // One vendor method, two internal methods that take the policy document in their @put
            // parameter, and an unknown @reboot that should get code 1.
            int rc = TestAdapter.Exec(Doc("exec", "<si:methods>" + Method("Restart", "delay", "5 & <now>") + Method("@enter-managed-mode", "@put", policy) + Method("@set-machine-group-policy", "@put", policy) + Method("@reboot") + "</si:methods>"), out response);

            Assert.Equal(0, rc);
            Assert.Equal(new[] { "Restart" }, vendor.Select(m => m.Method));
            var items = Items(response);
            Assert.Equal(new[] { "Restart", "@enter-managed-mode", "@set-machine-group-policy", "@reboot" }, items.Select(i => i.GetAttribute("name")));
            Assert.Equal(new[] { "0", "0", "0", "1" }, items.Select(i => i.GetAttribute("code")));
            Assert.Equal("5 & <now>", items[0].GetAttribute("info"));
            Assert.Equal("5 & <now>", items[0].InnerText.Trim());
            // Single shows that this request raised exactly one toggle event, and that event is
            // the entry into managed mode.
            Assert.True(toggles.Single().IsManaged);
            Assert.Equal(new[] { "Shape=round", "Size=large" }, toggles[0].Policy.Cast<SiamPut>().Select(p => p.Name + "=" + p.Value));
            // @set-machine-group-policy forwards its decoded policy to the PUT handler.
            Assert.Equal(new[] { "Shape", "Size" }, policyPuts.Cast<SiamPut>().Select(p => p.Name));
            Assert.Equal(9, adapter.State);
            Assert.True(adapter.IsManaged);

            Assert.Equal(0, TestAdapter.Exec(Doc("exec", "<si:methods>" + Method("@exit-managed-mode", "@put", policy) + "</si:methods>"), out response));

            Assert.False(toggles[1].IsManaged);
            // The exit event carries the two policy items as well, and the state returns to 8.
            Assert.Equal(2, toggles[1].Policy.Count);
            Assert.Equal(8, adapter.State);
            Assert.False(adapter.IsManaged);
        }

        [Fact]
        public void ManagedModeSwitchesEvenWhenNoHandlerTakesThePolicy()
        {
            bool called = false;
            SiamSingletonService.OnEnterManagedMode += (s, e) => called = true;

            // The parameter is not a PUT document, so decoding the policy fails and the enter
            // handler is never called.
            TestAdapter.Exec(Doc("exec", "<si:methods>" + Method("@enter-managed-mode", "@put", "not a document") + "</si:methods>"), out response);

            Assert.False(called);
            Assert.Equal("Succeeded, but vendor threw exception in handler", Items(response)[0].GetAttribute("info"));
            // The mode still switches: with no state (0) beforehand, the value becomes 1.
            Assert.Equal(1, adapter.State);

            // This test registers no exit handler, and the method has no @put parameter.
            TestAdapter.Exec(Doc("exec", "<si:methods>" + Method("@exit-managed-mode") + "</si:methods>"), out response);

            Assert.Equal("Succeeded, no vendor handler", Items(response)[0].GetAttribute("info"));
            Assert.Equal(0, adapter.State);
        }

        [Fact]
        public void ManagedStateProbesReadTheRegistryValue()
        {
            // With the key deleted, State reads 0 and nothing counts as managed.
            Assert.Equal(0, adapter.State);
            Assert.False(adapter.IsManaged);

            SetState(9);
            Assert.Equal(9, adapter.State);
            // All four probes are read from the same value: 9 gives managed, I1 and I2 but not I3,
            // and 6 gives the reverse.
            Assert.Equal(new[] { true, true, true, false }, new[] { adapter.IsManaged, adapter.IsI1Allowed, adapter.IsI2Allowed, adapter.IsI3Allowed });

            SetState(6);
            Assert.Equal(new[] { false, false, false, true }, new[] { adapter.IsManaged, adapter.IsI1Allowed, adapter.IsI2Allowed, adapter.IsI3Allowed });

            // A value that is no DWORD is a read failure, which reads as 0.
            SetState("managed");
            Assert.Equal(0, adapter.State);
        }

        static SiamDirective Directive(string xml, SiamRequestDirectiveType type)
        {
            var doc = new XmlDocument();
            doc.LoadXml(Doc("values", xml));
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("si", Constants.SIAM_NAMESPACE);
            // Create is called without a password argument, and the item is the first child of the
            // wrapping values root.
            return SiamDirective.Create(doc.DocumentElement.FirstChild, type, ns);
        }

        [Fact]
        public void ModelsCompareByContentAndAreUnequalToNullAndOtherTypes()
        {
            var get = (SiamGet)Directive("<si:value name='Color'/>", SiamRequestDirectiveType.Get);
            var exec = (SiamExec)Directive(Method("Restart", "delay", "5").Replace("</si:params>", "<si:param name='now'>1</si:param></si:params>"), SiamRequestDirectiveType.Exec);
            var reordered = (SiamExec)Directive(Method("Restart", "now", "1").Replace("</si:params>", "<si:param name='delay'>5</si:param></si:params>"), SiamRequestDirectiveType.Exec);

            // The two are equal although their parameters are listed in the other order, and their
            // hash codes agree as well.
            Assert.Equal(exec, reordered);
            Assert.Equal(exec.Parameters.GetHashCode(), reordered.Parameters.GetHashCode());
            // Equals must return false, not throw, for null and for a model of another type, in
            // either direction.
            Assert.False(get.Equals((object)null));
            Assert.False(get.Equals(exec));
            Assert.False(exec.Equals(get));
            Assert.False(exec.Equals((object)null));
            Assert.False(SiamExecResponse.New().Equals(get));
            Assert.False(new SiamPutItemResponse().Equals(null));
        }

        [Fact]
        public void FailedDocumentsReturnTheirDispositionCode()
        {
            // Malformed XML, an item without a name and a maxLength that is not a number all give
            // 1, the parser-error code.
            Assert.Equal(1, TestAdapter.Get("<si:get", out response));
            Assert.Equal(1, TestAdapter.Get(Doc("get", Values("<si:value/>")), out response));
            Assert.Equal(1, TestAdapter.Get(Doc("get", Values("<si:value name='Color' maxLength='long'/>")), out response));
            // A PUT document sent to GET gives 4, and an EXEC with an empty methods list gives 3.
            Assert.Equal(4, TestAdapter.Get(Doc("put", Values("<si:value name='Color'>blue</si:value>")), out response));
            Assert.Equal(3, TestAdapter.Exec(Doc("exec", "<si:methods/>"), out response));
            // A failed document leaves the response empty.
            Assert.Equal("", response);
        }

        [Fact]
        public void VendorItemsThatNoHandlerAnswersReturn100()
        {
            string get = Doc("get", Values("<si:value name='Color'/>"));
            // With no handler registered, every verb returns 100 for a vendor item.
            Assert.Equal(100, TestAdapter.Get(get, out response));
            Assert.Equal(100, TestAdapter.Put(Doc("put", Values("<si:value name='Color'>blue</si:value>")), out response));
            Assert.Equal(100, TestAdapter.Exec(Doc("exec", "<si:methods>" + Method("Restart") + "</si:methods>"), out response));

            // A handler that sets no response counts the same as having no handler.
            SiamSingletonService.OnGetMethodCalled += (s, e) => { };
            Assert.Equal(100, TestAdapter.Get(get, out response));

            // Internal items are still answered, alone.
            Assert.Equal(0, TestAdapter.Get(Doc("get", Values("<si:value name='Color'/>", "<si:value name='@id'/>")), out response));
            Assert.Equal(new[] { "@id" }, Items(response).Select(i => i.GetAttribute("name")));

            adapter.Unregister();
            // A handler that throws also gives 100.
            SiamSingletonService.OnGetMethodCalled += (s, e) => { throw new InvalidOperationException(); };
            Assert.Equal(100, TestAdapter.Get(get, out response));

            SiamSingletonService.OnGetMethodCalled += (s, e) => e.Response = SiamGetResponse.New();
            // Unregister also removes a handler added after construction, so this get again has no
            // handler.
            adapter.Unregister();
            Assert.Equal(100, TestAdapter.Get(get, out response));
        }

        [Fact]
        public void LoggerWritesTheCallersClassAndMethodToTheLogFile()
        {
            string marker = Guid.NewGuid().ToString();

            Logger.Instance.error("marker {0}", marker);

            // The file listener writes into an hpqlog folder under the roaming application data
            // folder, using the configured file name.
            string log = Environment.ExpandEnvironmentVariables(@"%appdata%\hpqlog\" + Settings.LogFileName);
            string line = File.ReadAllLines(log).Single(l => l.Contains(marker));
            Assert.Contains("|Error      |", line);
            // The line ends with the test's class, method and signature, which shows that the
            // stack level set in Logger lands on the caller.
            Assert.EndsWith("SiamTests::LoggerWritesTheCallersClassAndMethodToTheLogFile{void()}|marker " + marker, line);
        }

        [Fact]
        public void LogFileListenerTakesItsLevelFromPolicyAndRollsAnOversizedFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string log = Path.Combine(dir, "test.log");
            Directory.CreateDirectory(dir);
            // A 2048-byte file already exists before the listener is created.
            File.WriteAllText(log, new string('x', 2048));
            try
            {
                using (var policy = Registry.LocalMachine.CreateSubKey(PolicyKey))
                {
                    policy.SetValue(Settings.LogLevelPolicyName, "warning");
                    // MaxLogSize 1 makes the existing file count as oversized.
                    policy.SetValue("MaxLogSize", 1);
                }

                var listener = new LogListenerFile(LoggingLevel.Verbose, Settings.PolicySubkeyName, Settings.LogLevelPolicyName, log);

                // The level name from the policy replaces the Verbose level passed in.
                Assert.Equal(LoggingLevel.Warning, listener._level);
                Assert.False(File.Exists(log));
                // Rolling renames the old file with a _0001 suffix and keeps its full content.
                Assert.Equal(2048, new FileInfo(Path.Combine(dir, "test_0001.log")).Length);

                // A level name that is not known leaves the given level.
                using (var policy = Registry.LocalMachine.CreateSubKey(PolicyKey)) policy.SetValue(Settings.LogLevelPolicyName, "loud");
                Assert.Equal(LoggingLevel.Verbose, new LogListenerFile(LoggingLevel.Verbose, Settings.PolicySubkeyName, Settings.LogLevelPolicyName, log)._level);
            }
            finally
            {
                // Cleanup sits in finally so that the policy key and the folder are removed even
                // when an assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
                Directory.Delete(dir, true);
            }
        }
    }
}
