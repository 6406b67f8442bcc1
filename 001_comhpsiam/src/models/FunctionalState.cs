/*
 * Combinable flags: Unmanaged is zero, Managed is bit 0, and bits 1 to 5 are I1Disabled to
 * I5Disabled.
 */
using System;

namespace com.hp.siam.models
{
	[Flags]
	internal enum FunctionalState
	{
		Unmanaged = (0 << 0),
		Managed = (1 << 0),
		I1Disabled = (1 << 1),
		I2Disabled = (1 << 2),
		I3Disabled = (1 << 3),
		I4Disabled = (1 << 4),
		I5Disabled = (1 << 5),

	}
}
