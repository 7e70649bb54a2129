/*
 * Account-link flag set; NoFlags is zero, NintendoNsaId the single bit 1.
 */
using System;

namespace Epic.OnlineServices.Auth
{
	[Flags]
	public enum LinkAccountFlags
	{
		NoFlags,
		NintendoNsaId = 1
	}
}
