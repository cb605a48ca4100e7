namespace TalteLio.Domain.Model
{
	using System;

	/// <summary>
	/// Fixed rule kind ids. Each value must stay unchanged and unique, since these ids are compared
	/// with one another to tell the built-in rule kinds apart.
	/// </summary>
	public static class SystemRules
	{
		/// <summary>
		/// Custom rule.
		/// </summary>
		public static readonly Guid Custom = Guid.Parse(@"9926E80C-2252-48C0-A143-4CB0B44159BD");

		/// <summary>
		/// A rule that copies a value from one field to another.
		/// </summary>
		public static readonly Guid Copy = Guid.Parse(@"83F57DF9-E89D-443D-B6F2-2BBFC442BFA7");

		/// <summary>
		/// A rule that assigns a constant value.
		/// </summary>
		public static readonly Guid Constant = Guid.Parse(@"D420992C-00DB-42B6-8A1D-07B18F24D592");

		/// <summary>
		/// A rule that gets a substring value from a value.
		/// </summary>
		public static readonly Guid Substring = Guid.Parse(@"52077F16-F9C4-48E3-90BC-BB3E82075103");
	}
}
