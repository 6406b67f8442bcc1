/*
 * Event data carrying a list of policy directives and a managed-mode flag.
 */
namespace com.hp.siam.models
{
    using System;
    using System.Collections.Generic;

    public class SiamToggleManagedModeArgs : EventArgs
    {
        public List<SiamDirective> Policy = null;
        public bool IsManaged;
    }

}
