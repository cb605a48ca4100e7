// The flag and kind types of AssemblyDescriptor, with only the members the code names. Their real
// numbers are in the hidden number table (ConstantPool), which is not shipped: the numbers written
// here are placeholders that keep the members distinct, not the table's values.
using System;

namespace App
{
    /// <summary>The outcome bits of CheckLicense (Status); also the keys of ErrorLog.</summary>
    [Flags]
    internal enum AccessFlags
    {
        None = 0,
        distributionAdministration = 0x1,
    }

    /// <summary>The descriptor's settings and presence bits (Flags, Modes).</summary>
    [Flags]
    internal enum LayoutOptions
    {
    }

    /// <summary>Where TryReadContent and TryWriteContent find the key.</summary>
    internal enum StepKind
    {
        Path,
        Registry,
        Assembly,
    }

    internal enum OptionKind
    {
        None,
    }
}
