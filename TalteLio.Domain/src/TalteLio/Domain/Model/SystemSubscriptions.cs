/*
 * Holds two fixed subscription identifiers, parsed once from constant GUID strings when the class
 * initializes.
 */
namespace TalteLio.Domain.Model
{
	using System;

	public static class SystemSubscriptions
	{
		public static readonly Guid System = Guid.Parse("EF88C684-776F-45C8-9A6D-A94EF7D26456");
		public static readonly Guid BravetorPC = Guid.Parse("22D02856-07ED-4159-8C92-B4368EAB671C");
	}
}
