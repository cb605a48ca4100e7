/*
 * Adapts a ByteStorage to the System.ComponentModel.License contract, reading the key from it and
 * releasing it on Dispose. Every member reports any exception with this instance to
 * ExceptionReporter, then rethrows it with the original stack trace.
 */
using System;

namespace EmbeddedAssemblies
{
[System.Runtime.InteropServices.ComVisible(false)]
internal class LicenseWrapper : System.ComponentModel.License {
    /// <summary>
    /// Set once by the constructor and never cleared, so Source still returns it after Dispose.
    /// </summary>
    private ByteStorage source;


    public LicenseWrapper(ByteStorage source) {
        this.source = source;
    }

    public override string LicenseKey {
        get {
            try {
                return source.Key;
            } catch (System.Exception c) {
                ExceptionReporter.Report(c, this);
                throw;
            } 
        }
    }


    public override void Dispose() {
        try {
            source.Release();
        } catch (System.Exception a) {
            ExceptionReporter.Report(a, this);
            throw;
        } 
    }


    public ByteStorage Source {
        get {
            try {
                return source;
            } catch (System.Exception c) {
                ExceptionReporter.Report(c, this);
                throw;
            } 
        }
    }
}

}
