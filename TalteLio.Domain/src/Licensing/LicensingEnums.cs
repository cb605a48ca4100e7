// The flag and mode types the licence record uses, with only the members the code names. Their
// real numbers are in the hidden number table (NumericConstants), which is not shipped: the numbers
// written here are placeholders that keep the members distinct, not the table's values.
using System;

namespace Licensing
{
    /// <summary>The licence record's settings and presence bits (State).</summary>
    [Flags]
    internal enum AccessFlags : uint
    {
        Unlicensed = 0x1,
        ProtectLicenseKey = 0x2,
    }

    /// <summary>The outcome bits of a licence evaluation; also the keys of Errors.</summary>
    [Flags]
    internal enum TraceFlags
    {
    }

    [Flags]
    internal enum ProcessFlags : uint
    {
    }

    /// <summary>Where the licence came from (LicenseSourceValue).</summary>
    internal enum LogFlags
    {
    }

    /// <summary>Extended settings of the record (ExtendedState).</summary>
    [Flags]
    internal enum CacheFlags
    {
    }

    /// <summary>The stage of the cached validation (ValidationStateValue); 0 means not yet validated.</summary>
    internal enum WaitStage
    {
    }

    internal enum ResourceFlags
    {
    }

    /// <summary>Where LoadContent and SaveContent read and write the key: a file, the registry or a resource.</summary>
    internal enum ReadMode
    {
    }

    internal enum LoadPhase
    {
    }

    /// <summary>Where SplitOnce puts text that has no separator.</summary>
    internal enum LoadMode
    {
        EntireString,
    }
}
