using System;

namespace TalteLio.Domain.Model;

/// <summary>
/// Fixed identifiers for built-in data types. Each Guid is parsed once when the type initializes.
/// Compare data types by these values, not by member name.
/// </summary>
public static class SystemDataType
{
	public static readonly Guid Int = Guid.Parse("93bed40e-a0b1-40a0-97d2-4b9db659bd10");

	public static readonly Guid String = Guid.Parse("fe87bd7a-c50f-4ed6-ad41-990074d3e701");

	public static readonly Guid Binary = Guid.Parse("458f7545-f6a8-401c-8b30-4fc3dbf00cb2");

	public static readonly Guid Guid = Guid.Parse("8eac8d09-e460-45fd-8bd0-68b107e080c1");

	public static readonly Guid Number = Guid.Parse("ce0bbc1a-24ff-4faf-97a2-66e61deaa040");

	public static readonly Guid DateTime = Guid.Parse("0d467f4a-f538-483f-b907-f7c295748558");

	public static readonly Guid Boolean = Guid.Parse("db64c317-2aa7-4ce7-9d0d-3b392639d55d");

	public static readonly Guid Entity = Guid.Parse("dcc65f1d-b326-4642-99a6-d77c15bb9fb5");
}
/// <summary>
/// Fixed identifiers for built-in contexts, parsed once when the type initializes.
/// </summary>
public static class SystemContexts
{
	public static readonly Guid Default = Guid.Parse("2461f3c6-a2b1-4ca7-9a3b-67aaafe81c39");

	public static readonly Guid BravetorPC = Guid.Parse("4dfd5923-6c78-48bc-9fc7-3801674c0fdf");
}
