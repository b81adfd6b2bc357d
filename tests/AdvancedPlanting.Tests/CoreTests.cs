/*
 * Tests the planting geometry library on its own. Each test turns flat x,z number lists into
 * control points. It passes them to CurveBuilder.Build to check the curve's shape, or to
 * PlantingLayout.Generate to check the planting points, rows, flags and extent that come back.
 * Request fills in a baseline LayoutRequest that each test changes field by field before
 * generating. A test that compares two runs changes only one field between them, so any difference
 * comes from that field alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedPlanting.Core;
using Xunit;

namespace AdvancedPlanting.Tests
{
    /// <summary>The geometry library, called as the plug-in calls it: clicks in, curve and plants out.</summary>
    public class CoreTests
    {
        /// <summary>
        /// Reads the arguments two at a time as x then z, so Clicks(0, 0, 4, 0) gives (0,0) and
        /// (4,0); it expects an even count.
        /// </summary>
        private static List<Vec2> Clicks(params float[] xz)
        {
            var points = new List<Vec2>();
            for (int i = 0; i < xz.Length; i += 2) points.Add(new Vec2(xz[i], xz[i + 1]));
            return points;
        }

        private static LayoutRequest Request(PathMode mode, params float[] xz)
        {
            // The baseline is 1 m spacing with a 0.5 m minimum distance. At this spacing a 4 m
            // segment holds plants at 0, 1, 2, 3 and 4.
            return new LayoutRequest { Mode = mode, ControlPoints = Clicks(xz), Spacing = 1f, MinDistance = 0.5f };
        }

        [Fact]
        public void CurveFromClicksInEachMode()
        {
            Polyline segment = CurveBuilder.Build(PathMode.Segment, Clicks(0, 0, 4, 0));
            Assert.Equal(4f, segment.Length, 3);
            Assert.False(segment.IsClosed);

            // The three clicks lie on the circle of radius 2 around the origin. The arc through
            // them keeps every vertex 2 from the origin and passes over the middle click (0,2).
            Polyline arc = CurveBuilder.Build(PathMode.Arc, Clicks(-2, 0, 0, 2, 2, 0));
            Assert.All(arc.Points, p => Assert.Equal(2f, Vec2.Distance(p, Vec2.Zero), 3));
            Assert.True(arc.DistanceTo(new Vec2(0, 2)) < 0.01f);
            Assert.False(arc.IsClosed);

            // Circle reads the first click as the centre and the second as a point on the rim.
            // (4,1) is 3 from (1,1), so every vertex sits at radius 3.
            Polyline circle = CurveBuilder.Build(PathMode.Circle, Clicks(1, 1, 4, 1));
            Assert.True(circle.IsClosed);
            Assert.All(circle.Points, p => Assert.Equal(3f, Vec2.Distance(p, new Vec2(1, 1)), 3));

            List<Vec2> through = Clicks(0, 0, 2, 1, 4, -1, 6, 0);
            Polyline spline = CurveBuilder.Build(PathMode.Spline, through);
            // The spline must pass within 0.001 of every click, not merely near them.
            Assert.All(through, c => Assert.True(spline.DistanceTo(c) < 0.001f));
            Assert.False(spline.IsClosed);
            // An open curve that comes back to its first click keeps its last stretch.
            Polyline back = CurveBuilder.Build(PathMode.Spline, Clicks(0, 0, 4, 0, 4, 4, 0, 0));
            Assert.False(back.IsClosed);
            Assert.True(Vec2.Distance(back.Points[back.Count - 1], Vec2.Zero) < 0.001f);

            // Contour closes the loop even though its last click is not its first.
            Polyline contour = CurveBuilder.Build(PathMode.Contour, Clicks(0, 0, 4, 0, 4, 4, 0, 4));
            Assert.True(contour.IsClosed);
        }

        [Fact]
        public void PlantsAlongASegmentAtTheSpacing()
        {
            LayoutResult result = PlantingLayout.Generate(Request(PathMode.Segment, 0, 0, 4, 0));

            // Plants start on the first click and step by Spacing up to and including the far end:
            // 0 to 4 at 1 m gives five X values.
            Assert.Equal(new[] { 0f, 1f, 2f, 3f, 4f }, result.Points.Select(p => (float)Math.Round(p.Position.X, 3)));
            Assert.All(result.Points, p => Assert.Equal(0f, p.Position.Z, 3));
            Assert.False(result.Truncated);
        }

        /// <summary>
        /// Left adds rows on +Z only (offsets 0, 1) and Right on -Z only. Both centres the rows on
        /// the guide, and with an even count under Both the extra row goes left, as -1..2 for four
        /// rows shows.
        /// </summary>
        [Theory]
        [InlineData(RowSide.Left, 2, new[] { 0, 1 })]
        [InlineData(RowSide.Right, 2, new[] { 0, -1 })]
        [InlineData(RowSide.Both, 3, new[] { -1, 0, 1 })]
        [InlineData(RowSide.Both, 4, new[] { -1, 0, 1, 2 })]
        public void RowsGrowTowardTheSideOrCentreOnTheGuide(RowSide side, int rows, int[] offsets)
        {
            LayoutRequest request = Request(PathMode.Segment, 0, 0, 4, 0);
            request.Rows = rows;
            request.Side = side;
            request.RowSpacing = 1.5f;

            LayoutResult result = PlantingLayout.Generate(request);

            // Left of a line drawn toward +X is +Z; each row keeps its offset as its index.
            Assert.Equal(offsets.OrderBy(o => o), result.Points.Select(p => p.Row).Distinct().OrderBy(o => o));
            // A plant's Z is its row index times RowSpacing, so row -1 at 1.5 m sits at Z = -1.5.
            Assert.All(result.Points, p => Assert.Equal(p.Row * 1.5f, p.Position.Z, 2));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FillMakesConcentricRowsInwardWhicheverWayTheShapeWasDrawn(bool clockwise)
        {
            LayoutRequest request = Request(PathMode.Contour, 0, 0, 8, 0, 8, 8, 0, 8);
            // Reversing the corners makes the square run clockwise, so inward must not depend on
            // the drawing direction.
            if (clockwise) request.ControlPoints.Reverse();
            request.Fill = true;
            // The guide is built from the clicks after any reversal, so distances are measured to
            // the same curve the layout used.
            Polyline guide = CurveBuilder.Build(PathMode.Contour, request.ControlPoints);

            LayoutResult result = PlantingLayout.Generate(request);

            Assert.True(result.Points.Max(p => p.Row) >= 2);
            foreach (LayoutPoint p in result.Points)
            {
                // The loop through the corners bulges a little past the square; every inner row
                // stands inside it, at its own number of row spacings from the guide.
                if (p.Row > 0) Assert.True(Math.Max(Math.Abs(p.Position.X - 4f), Math.Abs(p.Position.Z - 4f)) < 4f);
                // With precision 0 both sides are rounded to whole numbers, so a plant's distance
                // from the guide must round to its row number.
                Assert.Equal(p.Row, guide.DistanceTo(p.Position), 0);
            }
        }

        [Fact]
        public void FillLeavesNoRowAcrossANarrowNeckThatHoldsTheFirstClick()
        {
            // Two lobes joined by a neck 3 m wide; the first click is on the neck, where the
            // second row inward has no room.
            LayoutRequest request = Request(PathMode.Contour, 0, 1.5f, -4, 1.5f, -8, 6, -14, 6, -14, -6, -8, -6,
                -4, -1.5f, 4, -1.5f, 8, -6, 14, -6, 14, 6, 8, 6, 4, 1.5f);
            request.Fill = true;
            // A larger cap keeps the two-lobed fill from being truncated before its inner rows.
            request.MaxPoints = 1000;
            Polyline guide = CurveBuilder.Build(PathMode.Contour, request.ControlPoints);

            LayoutResult result = PlantingLayout.Generate(request);

            Assert.True(result.Points.Max(p => p.Row) >= 3);
            // With 0.2 m of slack, no plant in row n may stand nearer than n to the guide. A row
            // drawn across the narrow neck would break this.
            Assert.All(result.Points, p => Assert.True(guide.DistanceTo(p.Position) > p.Row - 0.2f));
        }

        [Fact]
        public void JitterMovesPlantsButKeepsTheMinimumDistance()
        {
            LayoutRequest request = Request(PathMode.Contour, 0, 0, 20, 0, 20, 20, 0, 20);
            request.Fill = true;
            request.Spacing = 2f;
            request.MinDistance = 1.2f;
            request.MaxPoints = 1000;
            // The unjittered fill is kept as the grid to compare against.
            List<Vec2> grid = PlantingLayout.Generate(request).Points.Select(p => p.Position).ToList();
            request.Jitter = 1f;

            List<Vec2> jittered = PlantingLayout.Generate(request).Points.Select(p => p.Position).ToList();

            // At least one jittered plant must lie more than 5 cm from every grid point, which
            // shows the jitter moved something.
            Assert.Contains(jittered, p => grid.All(g => Vec2.Distance(g, p) > 0.05f));
            // Checks every pair, so each jittered plant keeps MinDistance from all the others, not
            // just its neighbours.
            for (int i = 0; i < jittered.Count; i++)
                for (int j = i + 1; j < jittered.Count; j++)
                    Assert.True(Vec2.Distance(jittered[i], jittered[j]) >= request.MinDistance);
        }

        [Fact]
        public void ThinningDropsTheSamePointsForTheSameSeed()
        {
            LayoutRequest request = Request(PathMode.Segment, 0, 0, 40, 0);
            // The count without thinning is the upper bound for the thinned runs.
            int all = PlantingLayout.Generate(request).Points.Count;
            request.Thinning = 0.5f;
            request.Seed = 7u;

            List<Vec2> first = PlantingLayout.Generate(request).Points.Select(p => p.Position).ToList();
            List<Vec2> again = PlantingLayout.Generate(request).Points.Select(p => p.Position).ToList();
            request.Seed = 8u;
            List<Vec2> otherSeed = PlantingLayout.Generate(request).Points.Select(p => p.Position).ToList();

            // A thinning of 0.5 must drop some points but not all of them.
            Assert.InRange(first.Count, 1, all - 1);
            Assert.Equal(first, again);
            Assert.NotEqual(first, otherSeed);
        }

        [Fact]
        public void LimitsTruncateAtThePlantCapAndRefuseATooLargeFigure()
        {
            LayoutRequest capped = Request(PathMode.Segment, 0, 0, 40, 0);
            // A 40 m segment at 1 m spacing holds 41 plants. A cap of 10 keeps the first ten and
            // sets Truncated.
            capped.MaxPoints = 10;
            LayoutResult truncated = PlantingLayout.Generate(capped);
            Assert.True(truncated.Truncated);
            Assert.Equal(10, truncated.Points.Count);

            // A centre at the origin and a rim point at (30,0) give radius 30, so the extent is
            // the 60 m diameter. That exceeds 50, so the layout is refused with no points.
            LayoutRequest large = Request(PathMode.Circle, 0, 0, 30, 0);
            large.MaxExtent = 50f;
            LayoutResult refused = PlantingLayout.Generate(large);
            Assert.True(refused.TooLarge);
            Assert.Equal(60f, refused.Extent, 3);
            Assert.True(refused.IsEmpty);
        }

        [Fact]
        public void DegenerateClicksGiveOnePlantOrNothing()
        {
            // A circle whose rim click equals its centre has radius zero and yields one plant at
            // the centre.
            LayoutResult zeroCircle = PlantingLayout.Generate(Request(PathMode.Circle, 3, 3, 3, 3));
            Assert.Equal(new Vec2(3, 3), Assert.Single(zeroCircle.Points).Position);

            // Two clicks are too few to define an arc, so the curve has no points.
            Assert.Empty(CurveBuilder.Build(PathMode.Arc, Clicks(0, 0, 1, 1)).Points);
            // A two-click contour encloses nothing and gives an empty layout.
            Assert.True(PlantingLayout.Generate(Request(PathMode.Contour, 0, 0, 4, 0)).IsEmpty);
        }
    }
}
