/*
 * Holds one fixed, shared user identifier, parsed once when the class is first used.
 */
using System;

namespace TalteLio.Domain.Model
{
	public static class CommonUsers
    {
		public static readonly Guid SystemUserId = Guid.Parse("bbbbbbbb-bbbb-bbbb-bbbb-bbbbbbbbbbbb");
	}
}
