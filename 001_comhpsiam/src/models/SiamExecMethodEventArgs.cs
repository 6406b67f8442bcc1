/*
 * Carries the vendor EXEC directives to the handler and the response the handler sets back.
 */
using System;
using System.Collections.Generic;

namespace com.hp.siam.models
{
    public class SiamExecMethodEventArgs : EventArgs
    {
        public List<SiamDirective> Request;
        public SiamExecResponse Response;
        public DocumentDispositionCode ResultCode;
    }
}
