// Stand-in for Prism 4's module contract (Microsoft.Practices.Prism.Modularity).
namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module, started once by the bootstrapper.</summary>
    public interface IModule
    {
        void Initialize();
    }
}
