// Stand-in for a lookup that .NET Framework's WCF does itself: Mono's client looks up the
// configured contract name ("Services.IUpdateService") as a type name in each loaded assembly
// before it lists their types, and the component's assembly can't list its types without WPF.
// This empty type answers to the name first; the client still uses the component's contract.
namespace Services
{
    [System.ServiceModel.ServiceContract]
    internal interface IUpdateService
    {
    }
}
