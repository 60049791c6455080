using System.Collections.Generic;
using Assets.Scripts.Level.Game;
using Assets.Scripts.Level.Unity;
using Assets.Scripts.SimpleCollision;
using Assets.Scripts.UI;
using Box2DX.Common;
using Xunit;

namespace Game.Tests
{
    // the solvers and polygon rules that the fence cuts and the bounces rest on
    public class CollisionTests
    {
        [Fact]
        public void CirclesHeadingTogetherCollideAndSwapVelocities()
        {
            var a = new MovingCircle(new Vec2(0, 0), new Vec2(1, 0), 1f, 1f, 1f);
            var b = new MovingCircle(new Vec2(2.5f, 0), new Vec2(-1, 0), 1f, 1f, 1f);
            a.Update(0.5f);
            b.Update(0.5f);
            Vec2 collision;
            Assert.True(CircleCircleSolvers.Collide(a, b, out collision));
            Assert.True(a.NewVelocity.X < 0);
            Assert.True(b.NewVelocity.X > 0);
        }

        [Fact]
        public void CirclesMovingApartDoNotCollide()
        {
            var a = new MovingCircle(new Vec2(0, 0), new Vec2(-1, 0), 1f, 1f, 1f);
            var b = new MovingCircle(new Vec2(1.5f, 0), new Vec2(1, 0), 1f, 1f, 1f);
            a.Update(0.1f);
            b.Update(0.1f);
            Vec2 collision;
            Assert.False(CircleCircleSolvers.Collide(a, b, out collision));
        }

        [Fact]
        public void CrossingLinesIntersectAtTheCrossingPoint()
        {
            Vec2 hit;
            Assert.True(LineLineSolvers.IsColliding(new Vec2(-1, 0), new Vec2(1, 0), new Vec2(0, -1), new Vec2(0, 1), out hit));
            Assert.Equal(0f, hit.X, 4);
            Assert.Equal(0f, hit.Y, 4);
            Assert.False(LineLineSolvers.IsColliding(new Vec2(-1, 0), new Vec2(1, 0), new Vec2(-1, 1), new Vec2(1, 1)));
            Assert.False(LineLineSolvers.IsColliding(new Vec2(-1, 0), new Vec2(1, 0), new Vec2(2, -1), new Vec2(2, 1)));
        }

        // a fence line from (0,0) to (10,0): its front is the +Y side
        [Fact]
        public void EdgeBouncesACircleComingAtItsFrontButLetsOneFromBehindThrough()
        {
            var line = CollisionLine.Create(new Vec2(0, 0), new Vec2(10, 0));
            var front = new MovingCircle(new Vec2(5, 2), new Vec2(0, -4), 1f, 1f, 1f);
            front.Update(0.5f);
            Assert.True(EdgeCircleSolvers.Collide(line, front));
            Assert.Equal(4f, front.NewVelocity.Y, 4);
            Assert.Equal(front.Position, front.NewPosition);

            var behind = new MovingCircle(new Vec2(5, -2), new Vec2(0, 4), 1f, 1f, 1f);
            behind.Update(0.5f);
            Assert.False(EdgeCircleSolvers.Collide(line, behind));
        }

        [Fact]
        public void EdgeEndCatchesACircleReachingTheCornerButNotOnePassingBeyond()
        {
            var line = CollisionLine.Create(new Vec2(0, 0), new Vec2(10, 0));
            var corner = new MovingCircle(new Vec2(10.5f, 2), new Vec2(0, -4), 1f, 1f, 1f);
            corner.Update(0.5f);
            Assert.True(EdgeCircleSolvers.Collide(line, corner));
            Assert.True(corner.NewVelocity.Y > 0);

            var beyond = new MovingCircle(new Vec2(12, 2), new Vec2(0, -4), 1f, 1f, 1f);
            beyond.Update(0.5f);
            Assert.False(EdgeCircleSolvers.Collide(line, beyond));
            Assert.False(EdgeCircleSolvers.IsColliding(line, beyond));
        }

        [Fact]
        public void PointInConvexPolygonNeedsEveryEdgeToHaveItOnTheLeft()
        {
            var square = new[]
            {
                CollisionLine.Create(new Vec2(0, 0), new Vec2(2, 0)),
                CollisionLine.Create(new Vec2(2, 0), new Vec2(2, 2)),
                CollisionLine.Create(new Vec2(2, 2), new Vec2(0, 2)),
                CollisionLine.Create(new Vec2(0, 2), new Vec2(0, 0)),
            };
            Assert.True(CollisionLine.IsPointInConvexPolygon(new Vec2(1, 1), square, 4));
            Assert.False(CollisionLine.IsPointInConvexPolygon(new Vec2(3, 1), square, 4));
        }

        // the goal areas' rule: the closing edge counts too, and a point on an edge is inside
        [Fact]
        public void ConvexPolyContainsPointsLeftOfEveryEdgeIncludingTheClosingOne()
        {
            var square = new[] { new Vec2(0, 0), new Vec2(2, 0), new Vec2(2, 2), new Vec2(0, 2) };
            Assert.True(MyCollision.SimpleConvexPolyContainsPoint(new Vec2(1, 1), square));
            Assert.True(MyCollision.SimpleConvexPolyContainsPoint(new Vec2(1, 0), square));
            Assert.False(MyCollision.SimpleConvexPolyContainsPoint(new Vec2(-1, 1), square));
        }

        // a fence field shaped as a U (counter-clockwise): the notch is outside, the arms inside
        [Fact]
        public void ConcavePolygonContainsTheArmsButNotTheNotch()
        {
            var u = new List<Vec2>
            {
                new Vec2(0, 0), new Vec2(6, 0), new Vec2(6, 4), new Vec2(4, 4),
                new Vec2(4, 2), new Vec2(2, 2), new Vec2(2, 4), new Vec2(0, 4)
            };
            Assert.True(MyCollision.ComplexPolygonContainsPoint(new Vec2(1, 3), u));
            Assert.False(MyCollision.ComplexPolygonContainsPoint(new Vec2(3, 3), u));
            // the ray runs along the notch's floor: that run of vertices must not flip the count
            Assert.True(MyCollision.ComplexPolygonContainsPoint(new Vec2(1, 2), u));
        }

        // joining fence lines: on the line means in line with it, within the line means between its ends
        [Fact]
        public void PointOnLineIsCollinearAndWithinLineIsBetweenTheEnds()
        {
            var start = new Vec2(0, 0);
            var end = new Vec2(10, 0);
            Assert.True(MyCollision.IsPointOnLine(start, end, new Vec2(15, 0)));
            Assert.False(MyCollision.IsPointOnLine(start, end, new Vec2(5, 0.01f)));
            Assert.False(MyCollision.CheckPointOnLineIsWithinLine(start, end, new Vec2(15, 0)));
            Assert.True(MyCollision.CheckPointOnLineIsWithinLine(start, end, new Vec2(5, 0)));
        }

        // a point below a line running along +X is on its right, by both side tests
        [Fact]
        public void BothSideTestsAgreeWhichSideOfALineAPointIsOn()
        {
            var start = new Vec2(0, 0);
            var end = new Vec2(10, 0);
            Assert.True(new MyCollision().IsPointToRightOfLine(start, end, new Vec2(5, -1)));
            Assert.Equal(MyCollision.Direction.Right, MyCollision.DirectionPointToLine(start, end, new Vec2(5, -1)));
            Assert.Equal(MyCollision.Direction.Left, MyCollision.DirectionPointToLine(start, end, new Vec2(5, 1)));
        }

        // two fence lines in line, meeting end to end at a post that is off by a rounding error, stay two lines
        [Fact]
        public void FenceLinesMeetingEndToEndAreNotJoined()
        {
            Vec2 start, end;
            Assert.False(FenceLine.AreJoined(new FenceLine(new Vec2(0, 0), new Vec2(10, 0)),
                new FenceLine(new Vec2(10.000001f, 0), new Vec2(20, 0)), out start, out end));
        }

        [Fact]
        public void LineTransformRoundTripsBetweenLocalAndGlobal()
        {
            var line = CollisionLine.Create(new Vec2(1, 1), new Vec2(1, 5));
            Vec2 local = line.GetLocal(new Vec2(2, 3));
            Vec2 back = line.GetGlobal(local);
            Assert.Equal(2f, back.X, 4);
            Assert.Equal(3f, back.Y, 4);
            Assert.Equal(4f, line.LineLength, 4);
        }

        [Fact]
        public void CcwSorterOrdersPointsAnticlockwiseAroundTheCentre()
        {
            var sorter = new TriangleCcwSorter { Centre = new Vec2(0, 0) };
            Assert.True(sorter.Compare(new Vec2(1, 0.1f), new Vec2(0.1f, 1)) < 0);
            Assert.True(sorter.Compare(new Vec2(0.1f, 1), new Vec2(1, 0.1f)) > 0);

            // the half to the left of a centre off the origin comes first, and a point is level with itself
            sorter.Centre = new Vec2(10, 0);
            Assert.True(sorter.Compare(new Vec2(9, 1), new Vec2(11, 1)) < 0);
            Assert.True(sorter.Compare(new Vec2(11, 1), new Vec2(9, 1)) > 0);
            Assert.Equal(0, sorter.Compare(new Vec2(11, 1), new Vec2(11, 1)));
        }
    }
}
