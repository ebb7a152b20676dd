/*
 * Flag bits where Default equals Itself and WithMembers is 3.
 */
using System;

namespace SyveFen.Annotations
{
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		Default = Itself,
		Itself = 1,
		Members = 2,
		WithMembers = Itself | Members
	}
}
