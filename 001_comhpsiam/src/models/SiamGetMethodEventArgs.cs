/*
 * Carries the vendor GET directives to the handler and the response the handler sets back.
 */
using System;
using System.Collections.Generic;

namespace com.hp.siam.models
{
    public class SiamGetMethodEventArgs : EventArgs
    {
        public List<SiamDirective> Request;
        public SiamGetResponse Response;
        public DocumentDispositionCode ResultCode;
    }
}
