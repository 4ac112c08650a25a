/*
 * Represents a candidate swap between two board points along with its resulting combos; SlotMove
 * pairs a slot with a from and a to point. A move's identity rests on a GUID created for each
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    public class PossibleMoveModel
    {
        public Point a;
        public Point b;
        public string id;
        public List<ComboModel> outcomes;

        public PossibleMoveModel(Point a, Point b, List<ComboModel> outcomes)
        {
            this.a = a;
            this.b = b;
            this.outcomes = outcomes;
            // Because each construction gets a new GUID, two moves with the same points and
            // outcomes still compare unequal; ==, Equals and GetHashCode all use this id.
            this.id = Guid.NewGuid().ToString();
        }

        public MoveDirection MoveDirection
        {
            get
            {
                // When a and b share a column (a.x == b.x), 0 is cast to MoveDirection; otherwise
                // 1 is, whichever side a lies on.
                return (MoveDirection)(a.x == b.x ? 0 : 1);
            }
        }

        public static bool operator ==(PossibleMoveModel p1, PossibleMoveModel p2)
        {
            if (ReferenceEquals(p1, p2))
                return true;
            if (ReferenceEquals(p1, null) || ReferenceEquals(p2, null))
                return false;
            return p1.id == p2.id;
        }
        public static bool operator !=(PossibleMoveModel p1, PossibleMoveModel p2)
        {
            return !(p1 == p2);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PossibleMoveModel))
            {
                return false; // return false since they can't be the same
            }
            else
            {
                return this == (PossibleMoveModel)obj;
            }
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }

    public class SlotMove
    {
        public SlotModel slot;
        public Point from;
        public Point to;
    }
}
