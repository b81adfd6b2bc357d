namespace AdvancedPlanting.Core
{
    /// <summary>How a draft path is used to generate lines.</summary>
    public enum PathMode { Segment, Arc, Circle, Spline, Contour }

    /// <summary>Which side(s) of a contour a planting line sits on.</summary>
    public enum RowSide { Both, Left, Right }
}
