using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Utility.Voronoi
{
    /// <summary>
    /// a voronoi tesselation, expressed as a set of Edges, Edges expressed as a set of pairs of points.
    /// Each edge has an associated LeftData and RightData index, which specifies which of the original data
    /// points generated this edge.
    /// </summary>
    class VoronoiGraph
    {
        public HashSet<Vector> Vertizes = new HashSet<Vector>();

        public HashSet<VoronoiEdge> Edges = new HashSet<VoronoiEdge>();
    } 
    
    /// <summary>
    /// a node that is being considered for insertion causing a "circle event"
    /// this node should be removed from the binary tree
    /// </summary>
    class VDataNode : VNode
    {
        public Vector DataPoint;

        public VDataNode(Vector DP)
            : base()
        {
            DataPoint = DP;
        }
    }

    /// <summary>
    /// a node that is representing a cut in the parabola. it will separate two StringNodes
    /// these are only known after a circle event (removal) has been processed
    /// </summary>
    class VEdgeNode : VNode
    {
        public VoronoiEdge Edge;
        public bool Flipped;

        public VEdgeNode(VoronoiEdge E, bool Flipped)
            : base()
        {
            Edge = E;
            this.Flipped = Flipped;
        }

        /// <summary>
        /// Returns x minus the parabolic cut between the two edge sites for sweep position ys.
        /// Flipped swaps which site is passed first. The result is rounded to 10 decimal places, so
        /// offsets below 1e-10 read as zero.
        /// </summary>
        public double Cut(double ys, double x)
        {
            if (!Flipped)
                return Math.Round(x - Fortune.ParabolicCut(Edge.LeftData[0], Edge.LeftData[1], Edge.RightData[0],
                                                           Edge.RightData[1], ys), 10);
            else
                return Math.Round(x - Fortune.ParabolicCut(Edge.RightData[0], Edge.RightData[1], Edge.LeftData[0],
                                                           Edge.LeftData[1], ys), 10);
        }
    }

    /// <summary>
    /// Abstract class marks any element (a point in data input space, or some point where two parabolas 
    /// will intersect in the future.
    /// </summary>
    abstract class VEvent : IComparable
    {
        #region IComparable Members

        public abstract double Y { get; }

        public abstract double X { get; }

        /// <summary>
        /// Events are ordered by Y first and by X on a tie. Any argument that is not a VEvent,
        /// including null, throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is VEvent))
                throw new ArgumentException("obj not VEvent!");

            int ret = Y.CompareTo(((VEvent) obj).Y);

            if (ret != 0)
                return ret;

            return X.CompareTo(((VEvent) obj).X);
        }

        #endregion
    }

    class VDataEvent : VEvent
    {
        public Vector DataPoint;

        public VDataEvent(Vector DP)
            : base()
        {
            DataPoint = DP;
        }

        public override double Y
        {
            get { return DataPoint[1]; }
        }

        public override double X
        {
            get { return DataPoint[0]; }
        }
    }

    class VCircleEvent : VEvent
    {
        public VDataNode NodeN;
        public VDataNode NodeL, NodeR;

        public Vector Center;

        public override double Y
        {
            // This is the centre's Y plus the radius, measured from NodeN's site. Example: centre
            // (0,0) and site (3,4) give Y = 5. It is rounded to 10 places like Cut.
            get { return Math.Round(Center[1] + MathTools.Dist(NodeN.DataPoint[0], NodeN.DataPoint[1], Center[0], Center[1]), 10); }
        }

        public override double X
        {
            get { return Center[0]; }
        }

        public bool Valid = true;
    }
}
