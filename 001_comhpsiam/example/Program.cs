/*
 * Runs an adapter from the command line: constructing ExampleAdapter registers lambdas on the
 * service's get, put, exec and managed-mode events. Each verb/file argument pair is then read and
 * passed to getImpl, putImpl or execImpl, and the return code and response text are printed. GET
 * and PUT share one static dictionary, so a value put earlier in the same run is returned by a
 * later get. The adapter must be constructed before the first call so that the handlers are in
 * place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.hp.siam.attributes;
using com.hp.siam.models;

namespace com.hp.siam.example
{
    /// <summary>
    /// A short adapter, run the way WMI runs one: each "get|put|exec FILE" pair hands the file to
    /// getImpl, putImpl or execImpl, and the return code and response are printed.
    /// </summary>
    [SiamProvider(CorrelationID: "ExampleCorrelator", Version: "1.0", ID: "SW_I20_ExampleCorrelator_Adapter", Description: "Example adapter", Publisher: "Example publisher")]
    class ExampleAdapter : SiamSingletonService
    {
        /// <summary>
        /// Static store shared by the get and put handlers for the life of the process; nothing is
        /// kept between runs.
        /// </summary>
        static Dictionary<string, string> values = new Dictionary<string, string>();

        ExampleAdapter()
        {
            OnGetMethodCalled += (s, e) =>
            {
                e.Response = SiamGetResponse.New();
                foreach (SiamGet get in e.Request)
                {
                    string val;
                    // An unknown name leaves val null and gives FailedItemNotKnown instead of
                    // Success.
                    bool known = values.TryGetValue(get.Name, out val);
                    e.Response.responses.Add(new SiamGetItemResponse() { Name = get.Name, Value = val, Code = (int)(known ? ItemDispositionCode.Success : ItemDispositionCode.FailedItemNotKnown) });
                }
            };
            OnPutMethodCalled += (s, e) =>
            {
                e.Response = SiamPutResponse.New();
                foreach (SiamPut put in e.Request)
                {
                    // The indexer overwrites, so when one request puts the same name twice the
                    // later value is kept.
                    values[put.Name] = put.Value;
                    e.Response.responses.Add(new SiamPutItemResponse() { Name = put.Name, Code = (int)ItemDispositionCode.Success });
                }
            };
            OnExecMethodCalled += (s, e) =>
            {
                e.Response = SiamExecResponse.New();
                foreach (SiamExec exec in e.Request)
                    e.Response.responses.Add(new SiamExecResponseMethodItem() { Method = exec.Method, Info = "Ran with " + exec.Parameters.Count + " parameters" });
            };
            OnEnterManagedMode += (s, e) => Console.WriteLine("OnEnterManagedMode: IsManaged={0}, Policy: {1}", e.IsManaged, string.Join(", ", e.Policy.Cast<SiamPut>().Select(p => p.Name + "=" + p.Value)));
            OnExitManagedMode += (s, e) => Console.WriteLine("OnExitManagedMode: IsManaged={0}, Policy: {1}", e.IsManaged, string.Join(", ", e.Policy.Cast<SiamPut>().Select(p => p.Name + "=" + p.Value)));
        }

        static void Main(string[] args)
        {
            var adapter = new ExampleAdapter();
            Console.WriteLine("ID={0} Description={1} Publisher={2} CorrelationID={3}", adapter.ID, adapter.Description, adapter.Publisher, adapter.CorrelationID);

            // Arguments are used in pairs; the i + 1 < args.Length test drops an unpaired last
            // argument, so "get a.xml put" runs only the get.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string response;
                string request = File.ReadAllText(args[i + 1]);
                // Any verb other than "get" or "put", misspelled ones included, is sent to
                // execImpl.
                int rc = args[i] == "get" ? getImpl(request, out response) : args[i] == "put" ? putImpl(request, out response) : execImpl(request, out response);

                Console.WriteLine("{0} {1}: {2}", args[i].ToUpper(), args[i + 1], rc);
                Console.WriteLine(response);
            }

            Console.WriteLine("State={0} IsManaged={1} IsI1Allowed={2} IsI2Allowed={3} IsI3Allowed={4}", adapter.State, adapter.IsManaged, adapter.IsI1Allowed, adapter.IsI2Allowed, adapter.IsI3Allowed);
        }
    }
}
