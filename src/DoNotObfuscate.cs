/*
 * Defines an empty marker attribute, allowed once on any target and not inherited.
 */
using System;

namespace RenneBex {
	[AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
	internal sealed class DoNotObfuscate : Attribute {}
}
