using System.Runtime.Serialization;

namespace SyveFen.Indicators.IndicatorsParameters
{
    /// <summary>Settings of the iceberg study, kept so saved indicator lists holding it still load.</summary>
    [DataContract]
    public class IcebergIndicatorSettings : IndicatorSettings
    {
    }
}
