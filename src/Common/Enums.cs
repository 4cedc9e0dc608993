/*
 * Declares two single-member enums in separate namespaces: MeasurementType with Blank, and KeyWord
 * with MeasurementType.
 */
namespace PegasusDataStorage.Schema.Enums
{
    public enum MeasurementType
    {
        Blank
    }
}

namespace Quant.EngineInterfaces
{
    public enum KeyWord
    {
        MeasurementType
    }
}
