// The flag and kind types of AssemblyDescriptor. Their numbers come from the hidden number table
// (ConstantPool), which is not shipped; only the members the code names are declared here.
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
