// Stand-in for the obfuscator's marker attributes (SmartAssembly.Attributes). The obfuscator is not
// part of this build, so the attributes only mark members and change nothing.
using System;

namespace SmartAssembly.Attributes
{
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public sealed class DoNotObfuscateAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public sealed class DoNotObfuscateTypeAttribute : Attribute
	{
	}
}
