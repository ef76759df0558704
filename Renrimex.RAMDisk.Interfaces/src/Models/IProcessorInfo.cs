/*
 * Describes one processor with numeric family, model and stepping identifiers, plus text for
 * maker, name, codename, package, specification and stepping.
 */
namespace Renrimex.RAMDisk.Interfaces.Models
{
    public interface IProcessorInfo
    {
        int Id { get; }
        uint Family { get; }
        uint Model { get; }
        uint SteppingId { get; }
        string Codename { get; }
        string Manufacturer { get; }
        string Name { get; }
        string Package { get; }
        string Specification { get; }
        string Stepping { get; }
    }
}
