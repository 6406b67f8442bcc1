/*
 * Event data pairing a request list of directives with a put response and result code; both
 * references start null.
 */
namespace com.hp.siam.models
{
    using System;
    using System.Collections.Generic;

    public class SiamPutMethodEventArgs : EventArgs
    {
        public List<SiamDirective> Request = null;
        public SiamPutResponse Response = null;
        public DocumentDispositionCode ResultCode;
    }
}
