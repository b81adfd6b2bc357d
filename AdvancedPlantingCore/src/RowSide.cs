namespace AdvancedPlanting.Core
{
    /// <summary>Which side(s) of a contour a planting line sits on.</summary>
    public enum RowSide { Both, Left, Right }
}
