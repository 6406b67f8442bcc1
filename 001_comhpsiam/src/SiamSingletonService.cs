/*
 * Acts as the abstract WMI singleton provider. It takes GET, PUT and EXEC request documents as XML
 * strings, hands the vendor directives to static events and answers the private directives itself.
 * getImpl, putImpl and execImpl each decode the document with DocumentParser, validate it against
 * the provider attributes and split the directives with Helpers.splitDirectives. Each then raises
 * its event for the regular directives, appends results for the internal ones through an
 * evaluatePrivateDirectives overload, and serialises the response with toXml. The attributes and
 * the events are static and shared by all instances, so an instance must be built before the
 * static methods run. The managed state lives in a registry value that State reads and
 * toggleManagedMode rewrites.
 */
using com.hp.siam.core;
using System;
using System.Management.Instrumentation;
using com.hp.siam.attributes;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using com.hp.siam.core.Properties;
using Microsoft.Win32;
using com.hp.siam.models;

namespace com.hp.siam
{
	/// <summary>
	/// This class provides the base for the Siam adapter. The actual Siam adapter should derive from this,
	/// provide an actual WMI namespace that WMI can find and call the class 'SWI'SpecificationVersion'DrvSvcCorrelatorID'_Adapter'
	/// e.g. SW_I20_SCCMReportingServiceHDID_Adapter
	/// For now, this just sets up handlers for all method calls, and raises events which can be handled by the inheriting class
	/// </summary>
    [ManagementEntity(Name = "SW_ManagedSingletonService", External = true)]
    [ManagementQualifier("Description", Value = "HP Siam Framework 2.0 Singleton Provider Adapter")]
    public abstract class SiamSingletonService : SW_ManagedServiceBase
    {
        protected static Logger logger = Logger.Instance;
	    /// <summary>
	    /// Every constructor call overwrites this shared field from its own runtime type, so if
	    /// several subclasses are instantiated the last one built wins; getInternalValue and
	    /// toggleManagedMode dereference it directly.
	    /// </summary>
	    protected internal static SiamProviderAttribute _attributes;

	    /// <summary>
	    /// The events are static, so a handler registered through any instance serves every
	    /// request; each is raised with a null sender, and the handler reports back by setting
	    /// Response on the args object.
	    /// </summary>
	    public static event EventHandler<SiamExecMethodEventArgs> OnExecMethodCalled;
		public static event EventHandler<SiamGetMethodEventArgs> OnGetMethodCalled;
		public static event EventHandler<SiamPutMethodEventArgs> OnPutMethodCalled;

		/// <summary>
		/// Raised by toggleManagedMode only after the registry bit has already been written, so a
		/// handler sees the new mode in State.
		/// </summary>
		public static event EventHandler<SiamToggleManagedModeArgs> OnEnterManagedMode;
		public static event EventHandler<SiamToggleManagedModeArgs> OnExitManagedMode;

		public SiamSingletonService()
        {
            // Reads the attribute from the concrete subclass type, not from this abstract base, so
            // the derived provider class must carry it.
            _attributes = SiamProviderAttribute.toObject(GetType());

            // The checks run in this order, so a class missing several values reports only the
            // first: no attribute at all, then CorrelationID, Version and ID compared with the
            // NotSet sentinel.
            if (_attributes == null) throw new MissingFieldException("Main class is not decorated with SiamProvider attribute");
            if (_attributes.CorrelationID == SiamProviderAttribute.NotSet) throw new MissingFieldException("CorrelationID attribute is not defined");
            if (_attributes.Version == SiamProviderAttribute.NotSet) throw new MissingFieldException("Version attribute is not defined on main class");
            if (_attributes.ID == SiamProviderAttribute.NotSet) throw new MissingFieldException("ID attribute is not defined on main class");
        }

        #region ManagementProbe properties

        [ManagementProbe(Name = "ID")]
        public override string ID
        {
            get
            {
                return _attributes.ID;
            }
        }

        [ManagementProbe(Name = "Description")]
        public override string Description
        {
            get
            {
                return _attributes.Description;
            }
        }

        [ManagementProbe(Name = "Publisher")]
        public override string Publisher
        {
            get
            {
                return _attributes.Publisher;
            }
        }

        [ManagementProbe(Name = "CorrelationID")]
        public string CorrelationID
        {
            get
            {
                return _attributes.CorrelationID;
            }
        }

        /// <summary>
        /// Reads the value named Managed under the registry key built from CorrelationID,
        /// defaulting to 0 when absent; any exception is logged and also yields 0, so a read
        /// failure looks like unmanaged with every interface allowed.
        /// </summary>
        [ManagementProbe(Name = "State")]
        public int State
        {
            get
            {
                try
                {
                    string key = string.Format(Constants.REGISTRY_KEY_PATTERN_STATE, CorrelationID);

                    return Helpers.getRegistryValue(key, "Managed", 0);
                }
                catch (Exception e)
                {
                    logger.error("Error reading managed mode: " + e.Message);

                    return 0;
                }
            }
        }

        /// <summary>
        /// Each flag property calls State again, so every access re-reads the registry and two
        /// consecutive reads can differ if the mode is toggled in between.
        /// </summary>
        public bool IsManaged
        {
            get
            {
                return ((FunctionalState)this.State).HasFlag(FunctionalState.Managed);
            }
        }

        public bool IsI1Allowed
        {
            get
            {
                // The three I*Allowed properties invert their flags: a set Disabled bit means the
                // interface is not allowed, so a State of 0 allows all three.
                return ! ((FunctionalState)this.State).HasFlag(FunctionalState.I1Disabled);
            }
        }

        public bool IsI2Allowed
        {
            get
            {
                return ! ((FunctionalState)this.State).HasFlag(FunctionalState.I2Disabled);
            }
        }

        public bool IsI3Allowed
        {
            get
            {
                return ! ((FunctionalState)this.State).HasFlag(FunctionalState.I3Disabled);
            }
        }
        #endregion

        /// <summary>
        /// Returns a DocumentDispositionCode as int: the decode or validation failure code;
        /// FailedRequestNotHandled when vendor directives have no handler, or get a null response
        /// with no private directives left; otherwise whatever toXml returns. The document itself
        /// always carries Success as its disposition.
        /// </summary>
        protected static int getImpl(string xmlDocument, out string xmlResponse)
        {
            // Kept only when the request has no vendor directives; then this empty document
            // collects the private results alone.
            SiamGetResponse responseDocument = SiamGetResponse.New();
            List<SiamDirective> allDirectives, regularDirectives, internalDirectives;
            DocumentParser parser = new DocumentParser();

            bool verboseMode;

            // Assigns the out parameter up front so it is set on every early return; callers get
            // an empty string alongside a failure code.
            xmlResponse = "";

            Logger.Instance.verbose("Received GET document: {0}", xmlDocument);

            // The decode status is not checked here but handed to validateRequestDirective
            // together with the verbose flag, and only the combined result decides whether to
            // continue.
            DocumentDispositionCode status = parser.DecodeRequestDirectives(xmlDocument, out allDirectives, out verboseMode, SiamRequestDirectiveType.Get);
                
            // Check document for security
            status = Helpers.validateRequestDirective(status, verboseMode, _attributes);
            if (status != DocumentDispositionCode.Success) return (int)status;

            // split between vendor and private
            Helpers.splitDirectives(allDirectives, out internalDirectives, out regularDirectives);

            // With only private directives the vendor event is not raised at all.
            if (regularDirectives.Count > 0)
            {
                if (OnGetMethodCalled != null) logger.verbose("Calling GET vendor code handler with {0} directives", regularDirectives.Count);

                // Response starts null so that a handler which never sets it is detected below;
                // ResultCode is preset to FailedRequestNotHandled.
                SiamGetMethodEventArgs e = new SiamGetMethodEventArgs() { Request = regularDirectives, Response = null, ResultCode = DocumentDispositionCode.FailedRequestNotHandled };

                if (OnGetMethodCalled != null)
                {
                    try
                    {
                        OnGetMethodCalled(null, e);
                    }
                    catch (Exception ex)
                    {
                        // A vendor exception is logged and swallowed, and processing goes on with
                        // whatever Response the handler set before throwing, often still null.
                        logger.error("Vendor GET handler caused exception: " + ex.Message);
                    }
                }
                else
                {
                    // A missing handler fails the whole request even when private directives are
                    // also present, because this return comes before they are evaluated.
                    logger.verbose("No vendor GetMethodCalled handler registered, and request contained vendor directives");
                    xmlResponse = "";
                    return (int)DocumentDispositionCode.FailedRequestNotHandled;
                }

                if (e.Response == null)
                {
                    logger.verbose("Vendor GET method handler provided a null response");

                    xmlResponse = "";

                    // When private directives remain, the null Response is carried on and
                    // evaluatePrivateDirectives replaces it with a new empty document, so the
                    // reply holds only the private items.
                    if (internalDirectives.Count == 0) return (int)DocumentDispositionCode.FailedRequestNotHandled;
                }

                // From here the vendor's object is the response, and private items are appended to
                // its list after the vendor's own items.
                responseDocument = e.Response;
            }

            evaluatePrivateDirectives(ref responseDocument, internalDirectives, parser);

            // toXml returns Success or FailedParserError; on failure xmlResponse is set to null
            // rather than an empty string.
            int rc = (int)responseDocument.toXml(DocumentDispositionCode.Success, out xmlResponse);

            Logger.Instance.traceout("Done with vendor code, responding to GET document: ({0}): {1}", rc, xmlResponse);

            return rc;
        }

		/// <summary>
		/// Follows the same steps and return codes as getImpl with the PUT types; private PUT
		/// directives are never applied, and each comes back as FailedItemNotKnown.
		/// </summary>
		protected static int putImpl(string xmlDocument, out string xmlResponse)
		{
			SiamPutResponse responseDocument = SiamPutResponse.New();
			List<SiamDirective> allDirectives, regularDirectives, internalDirectives;
            DocumentParser parser = new DocumentParser();
            bool verboseMode;

            xmlResponse = "";

            logger.verbose("Received PUT document: {0}", xmlDocument);

            DocumentDispositionCode status = parser.DecodeRequestDirectives(xmlDocument, out allDirectives, out verboseMode, SiamRequestDirectiveType.Put);
                
            // Check document for security
            status = Helpers.validateRequestDirective(status, verboseMode, _attributes);
            if (status != DocumentDispositionCode.Success) return (int)status;

            // split between vendor and private
            Helpers.splitDirectives(allDirectives, out internalDirectives, out regularDirectives);

            if (regularDirectives.Count > 0)
            {
                if (OnPutMethodCalled != null) logger.verbose("Calling PUT vendor code handler with {0} directives", allDirectives.Count);

				SiamPutMethodEventArgs e = new SiamPutMethodEventArgs() { Request = regularDirectives, Response = null, ResultCode = DocumentDispositionCode.FailedRequestNotHandled };

                if (OnPutMethodCalled != null)
                {
                    try
                    {
                        OnPutMethodCalled(null, e);
                    }
                    catch (Exception ex)
                    {
                        logger.error("Vendor PUT handler caused exception: " + ex.Message);
                    }
                }
                else
                {
                    logger.verbose("No vendor PutMethodCalled handler registered");
                    xmlResponse = "";
                    return (int)DocumentDispositionCode.FailedRequestNotHandled;
                }

                if (e.Response == null)
                {
                    logger.verbose("Vendor PUT method handler provided a null response");
                    xmlResponse = "";

                    if (internalDirectives.Count == 0) return (int)DocumentDispositionCode.FailedRequestNotHandled;
                }
                
                responseDocument = e.Response;
            }

            evaluatePrivateDirectives(ref responseDocument, internalDirectives, parser);
                                    
            int rc = (int)responseDocument.toXml(DocumentDispositionCode.Success, out xmlResponse);

            logger.verbose("Responding to PUT document: ({0}): {1}", rc, xmlResponse);

            return rc;
		}

		/// <summary>
		/// Follows the same steps and return codes as getImpl with the EXEC types; private EXEC
		/// directives are dispatched by method name to the managed-mode toggles or to the machine
		/// policy handler.
		/// </summary>
		protected static int execImpl(string xmlDocument, out string xmlResponse)
		{
			SiamExecResponse responseDocument = SiamExecResponse.New();
			List<SiamDirective> allDirectives, regularDirectives, internalDirectives;
            DocumentParser parser = new DocumentParser();
            bool verboseMode;

            xmlResponse = "";

            logger.verbose("Received EXEC document: {0}", xmlDocument);

            DocumentDispositionCode status = parser.DecodeRequestDirectives(xmlDocument, out allDirectives, out verboseMode, SiamRequestDirectiveType.Exec);
                
            // Check document for security
            status = Helpers.validateRequestDirective(status, verboseMode, _attributes);
            if (status != DocumentDispositionCode.Success) return (int)status;

            // split between vendor and private
            Helpers.splitDirectives(allDirectives, out internalDirectives, out regularDirectives);

            if (regularDirectives.Count > 0)
            {
                if (OnExecMethodCalled != null) logger.verbose("Calling EXEC vendor code handler with {0} directives", allDirectives.Count);

				SiamExecMethodEventArgs e = new SiamExecMethodEventArgs() { Request = regularDirectives, Response = null, ResultCode = DocumentDispositionCode.FailedRequestNotHandled };

                if (OnExecMethodCalled != null)
                {
                    try
                    {
                        OnExecMethodCalled(null, e);
                    }
                    catch (Exception ex)
                    {
                        logger.error("Vendor EXEC handler caused exception: " + ex.Message);
                    }
                }
                else
                {
                    logger.verbose("No vendor ExecMethodCalled handler registered");
                    xmlResponse = "";
                    return (int)DocumentDispositionCode.FailedRequestNotHandled;
                }

                if (e.Response == null)
                {
                    logger.verbose("Vendor EXEC method handler provided a null response");
                    xmlResponse = "";

                    if (internalDirectives.Count == 0) return (int)DocumentDispositionCode.FailedRequestNotHandled;
                }

                responseDocument = e.Response;
            }

            // The parser is passed on so the exec helpers can turn '@put' parameters back into PUT
            // directives.
            evaluatePrivateDirectives(ref responseDocument, internalDirectives, parser);

            int rc = (int)responseDocument.toXml(DocumentDispositionCode.Success, out xmlResponse);

            logger.verbose("Responding to EXEC document: ({0}): {1}", rc, xmlResponse);

            return rc;
		}

        #region Directive handling
        /// <summary>
        /// Compares the name case-insensitively with the public properties of the attribute
        /// object's runtime type, so 'correlationid' matches CorrelationID, and the first match
        /// wins. A matching property that is not a string yields a null value but still reports
        /// Success; no match yields null and FailedItemNotKnown.
        /// </summary>
        private static ItemDispositionCode getInternalValue(string Name, out string val)
        {
            logger.verbose("looking for an internal value called {0}", Name);

            PropertyInfo[] properties = _attributes.GetType().GetProperties();

            foreach (var p in properties)
            {
                if (String.Compare(p.Name, Name, ignoreCase: true) == 0)
                {
                    val = p.GetValue(_attributes, null) as string;
                    logger.verbose("Found internal value called {0} -> {1}", Name, val);
                    return ItemDispositionCode.Success;
                }
            }

            val = null;
            return ItemDispositionCode.FailedItemNotKnown;
        }

        #endregion

        #region Vendor and internal directive handling

        private static void evaluatePrivateDirectives(ref SiamGetResponse responseDocument, List<SiamDirective> internalDirectives, DocumentParser parser)
        {
            // Accepts a null response because a vendor handler may leave one; an empty document is
            // created so the private results still have a list to go into.
            if (responseDocument == null) responseDocument = SiamGetResponse.New();

            string val;

            // The foreach casts every directive to SiamGet, relying on the parser having built all
            // items with the Get type; any other subclass would throw InvalidCastException.
            foreach (SiamGet d in internalDirectives)
            {
                SiamGetItemResponse itr = new SiamGetItemResponse();

                logger.verbose("Evaluating private get directive '{0}'", d.Name);

                // The first character of the directive name is dropped before the property lookup,
                // while the response item echoes the full name unchanged.
                itr.Code = (int)getInternalValue(d.Name.Remove(0, 1), out val);
                itr.Name = d.Name;
                itr.Value = val;

                responseDocument.responses.Add(itr);
            }
        }

		private static void evaluatePrivateDirectives(ref SiamPutResponse responseDocument, List<SiamDirective> internalDirectives, DocumentParser parser)
		{
            if (responseDocument == null) responseDocument = SiamPutResponse.New();
							
			// Every private PUT gets a FailedItemNotKnown item carrying its name; nothing is
			// written and no Value is set.
			foreach (SiamPut p in internalDirectives)
			{
                logger.verbose("Evaluating private put directive '{0}'", p.Name);

                SiamPutItemResponse itr;

                logger.verbose("Unsupported internal property (ignoring): " + p.Name);

                itr = new SiamPutItemResponse();
                itr.Name = p.Name;
                itr.Code = (int)ItemDispositionCode.FailedItemNotKnown;

                responseDocument.responses.Add(itr);
            }
		}

        private static void evaluatePrivateDirectives(ref SiamExecResponse responseDocument, List<SiamDirective> internalDirectives, DocumentParser parser)
        {
            if (responseDocument == null) responseDocument = SiamExecResponse.New();

            // Exactly one response item is appended per directive, in directive order, after any
            // vendor items already in the list.
            foreach (SiamExec d in internalDirectives)
            {
                logger.verbose("Evaluating private exec directive '{0}'", d.Method);

                switch (d.Method)
                {
                    case Constants.PRIVATE_METHOD_ENTER_MANAGED_STATE:
                        responseDocument.responses.Add(toggleManagedMode(d, true, parser));
                        break;
                    case Constants.PRIVATE_METHOD_EXIT_MANAGED_STATE:
                        responseDocument.responses.Add(toggleManagedMode(d, false, parser));
                        break;
                    case Constants.PRIVATE_METHOD_SET_MACHINE_POLICY:
                        responseDocument.responses.Add(setMachineGroupPolicy(d, parser));
                        break;
                    // Unknown private methods still get an item, so the caller sees a result for
                    // each requested method.
                    default:
                        logger.verbose("Unsupported internal method (ignoring): " + d.Method);

                        var methodResponse = new SiamExecResponseMethodItem();
                        methodResponse.Method = d.Method;
                        methodResponse.Code = (int)ItemDispositionCode.FailedItemNotKnown;
                        responseDocument.responses.Add(methodResponse);                        
                        break;
                }
            }
        }

        private static SiamExecResponseMethodItem setMachineGroupPolicy(SiamExec cmd, DocumentParser parser)
        {
            logger.tracein("Entering set-machine-group-policy");

            var methodItemOut = new SiamExecResponseMethodItem();

            methodItemOut.Method = cmd.Method;

            // Copying the event into a local before the null check keeps the check and the call on
            // the same delegate even if handlers change in between.
            EventHandler<SiamPutMethodEventArgs> handler = OnPutMethodCalled;

            if (handler != null)
            {
                try
                {
                    // The conversion sits inside the try, so an exception there is logged and
                    // reported the same way as a handler exception.
                    List<SiamDirective> policyPuts = Helpers.convertParameter(cmd.Parameters, "@put", parser);
                    handler(null, new SiamPutMethodEventArgs() { Request = policyPuts });
                }
                catch (Exception e)
                {
                    logger.error("Vendor put handler caused exception during GPO apply: " + e.Message);
                    methodItemOut.Info = "Succeeded, but vendor threw exception in handler";
                    methodItemOut.Code = (int)ItemDispositionCode.Success;
                }
            }
            else
            {
                logger.error("Vendor has not hooked handler for put document, to handle gpo apply");
                methodItemOut.Info = "Succeeded, no vendor handler";
                methodItemOut.Code = (int)ItemDispositionCode.Success;
            }

            logger.tracein("Done with set-machine-group-policy");

            return methodItemOut;
        }

        /// <summary>
        /// Sets or clears the Managed bit of the registry value, keeping the disabled-interface
        /// bits, before calling any handler. The mode therefore changes even when no handler is
        /// hooked or the handler throws, and later State reads see the new value.
        /// </summary>
        private static SiamExecResponseMethodItem toggleManagedMode(SiamExec cmd, bool on, DocumentParser parser)
        {
            string key = string.Format(Constants.REGISTRY_KEY_PATTERN_STATE, _attributes.CorrelationID);
            int state = Helpers.getRegistryValue(key, "Managed", 0);
            Helpers.setRegistryValue(key, "Managed", on ? state | (int)FunctionalState.Managed : state & ~(int)FunctionalState.Managed);

            var methodItemOut = new SiamExecResponseMethodItem();

            methodItemOut.Method = cmd.Method;

            // Entering raises OnEnterManagedMode and leaving raises OnExitManagedMode; the args
            // repeat the requested mode in IsManaged.
            EventHandler<SiamToggleManagedModeArgs> handler = on ? OnEnterManagedMode : OnExitManagedMode;

            if (handler != null)
            {
                try
                {
                    // Parameters named '@put' become PUT directives passed as Policy; a conversion
                    // failure lands in the same catch as a handler failure, after the registry has
                    // already changed.
                    List<SiamDirective> policyPuts = Helpers.convertParameter(cmd.Parameters, "@put", parser);
                    handler(null, new SiamToggleManagedModeArgs() { Policy = policyPuts, IsManaged = on });
                }
                catch (Exception e)
                {
                    logger.error("Vendor {0} handler caused exception: {1}", on ? "OnEnterManagedMode" : "OnExitManagedMode", e.Message);
                    methodItemOut.Info = "Succeeded, but vendor threw exception in handler";
                    methodItemOut.Code = (int)ItemDispositionCode.Success;
                }
            }
            else
            {
                logger.error("Vendor has not hooked handler for {0}", on ? "OnEnterManagedMode" : "OnExitManagedMode");
                methodItemOut.Info = "Succeeded, no vendor handler";
                methodItemOut.Code = (int)ItemDispositionCode.Success;
            }

            return methodItemOut;
        }
        #endregion

        /// <summary>
        /// Sets all five static events to null, which detaches handlers registered through every
        /// instance, not only this one.
        /// </summary>
        protected void RemoveAllRegistrations()
        {
            OnExecMethodCalled = null;
            OnGetMethodCalled = null;
            OnPutMethodCalled = null;

            OnEnterManagedMode = null;
            OnExitManagedMode = null;
        }
    }
}
