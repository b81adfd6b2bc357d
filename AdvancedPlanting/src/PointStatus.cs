namespace AdvancedPlanting;

/// <summary>
/// Outcome of evaluating one point of a patch or figure.
/// </summary>
public enum PointStatus
{
    /// <summary>
    /// Valid is the only status meaning a point can be planted.
    /// </summary>
    Valid,
    NoGround,
    NoBuildZone,
    PrivateZone,
    NeedCultivated,
    NeedDirt,
    WrongBiome,
    TooHot,
    TooCold,
    DeepSnow,
    InWater,
    NoSpace,
    Planted,
    /// <summary>
    /// The remaining statuses each give a reason a point is not plantable right now.
    /// </summary>
    Pending,
}
