/*
 * Holds a triangle as three vertex indexes, parsed from and printed as space-separated text, and
 * tests whether a line segment passes through a triangle given by three points. Read fills the
 * index array that ToString, IsValid and IsSimilar then read. IntersectWithLine finds where the
 * segment meets the triangle's plane, then counts edge crossings from that point to tell inside
 * from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace StringLineEditor
{
    class Triangle
    {
        internal int[] Indexes
        {
            get { return indexes; }
        }
        private int[] indexes = new int[3];

        internal Triangle()
        {
        }

        /// <summary>
        /// Keeps the given array itself, not a copy, so later changes to it show here; ToString and
        /// IsSimilar need at least three entries.
        /// </summary>
        internal Triangle(int[] indexesToUse)
        {
            indexes = indexesToUse;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", indexes[0], indexes[1], indexes[2]);
        }

        internal bool Read(string imString)
        {
            if (string.IsNullOrEmpty(imString))
            {
                return false;
            }

            char[] separator = new char[] { ' ' };
            // Repeated spaces yield no empty tokens, so "4  7 9" gives exactly three tokens and
            // indexes 4, 7, 9.
            string[] temp = imString.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            if (temp.Length != 3)
            {
                return false;
            }

            for (int i = 0; i < 3; i++)
            {
                int idxAsInt;
                if (!int.TryParse(temp[i], out idxAsInt))
                {
                    return false;
                }
                // Tokens before a failing one stay written, so "4 x 9" returns false with the
                // first index already 4.
                indexes[i] = idxAsInt;
            }

            return true;
        }

        internal bool IsValid
        {
            get
            {
                // Any repeated index, as in 2 2 5, makes the count of distinct values smaller and
                // the triangle invalid.
                if (indexes.Distinct().Count() != indexes.Count())
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True when each of this triangle's indexes appears in the other's, regardless of order,
        /// so 1 2 3 matches 3 1 2.
        /// </summary>
        internal bool IsSimilar(Triangle other)
        {
            int[] otherIndexes = other.Indexes;

            if (!otherIndexes.Contains(indexes[0]))
            {
                return false;
            }

            if (!otherIndexes.Contains(indexes[1]))
            {
                return false;
            }
            if (!otherIndexes.Contains(indexes[2]))
            {
                return false;
            }

            return true;
        }
       
        internal static bool IntersectWithLine(Point3d pl1, Point3d pl2, List<Point3d> trianglePts, out Point3d intersectionPt)
        {
            // Uses only the first three points of the list.
            return IntersectWithLine(pl1, pl2, trianglePts[0], trianglePts[1], trianglePts[2], out intersectionPt);
        }

        internal static bool IntersectWithLine(Point3d pl1, Point3d pl2, 
           Point3d pt1, Point3d pt2, Point3d pt3, out Point3d intersectionPt)
        {
            Vector3d v1 = pt2 - pt1;
            Vector3d v2 = pt3 - pt1;

            Plane p = new Plane(pt1, v1, v2);
            LineSegment3d line = new LineSegment3d(pl1, pl2);
            
            // Assigned first so the out value is set on every false return.
            intersectionPt = new Point3d();

            // Make sure line intersects the plane
            Point3d[] ptsToTest = p.IntersectWith(line);  
            if(IsNullOrEmpty<Point3d>(ptsToTest))
            {
                return false;
            }

            //Make sure point is inside triangle:
            LineSegment3d testLine = new LineSegment3d(ptsToTest[0], (pt1 - pt2).GetNormal() * 1.0e6); //Line from intersection along the direction of the first edge, long enough to leave the triangle
            int numberOfHits = 0;
            Tolerance testTol = new Tolerance(0.0001, 0.0001);
            if (!IsNullOrEmpty<Point3d>(testLine.IntersectWith(new LineSegment3d(pt1, pt2), testTol)))
            {
                numberOfHits += 1;
            }

            if (!IsNullOrEmpty<Point3d>(testLine.IntersectWith(new LineSegment3d(pt2, pt3), testTol)))
            {
                numberOfHits += 1;
            }
            if (!IsNullOrEmpty<Point3d>(testLine.IntersectWith(new LineSegment3d(pt3, pt1), testTol)))
            {
                numberOfHits += 1;
            }

            // If even numberOfHits point is outside
            if ((numberOfHits % 2) == 0)
            {
                return false;
            }

            intersectionPt = ptsToTest[0];
            return true;
        }

        internal static bool IsNullOrEmpty<T>(T[] array)
        {
            return (array == null || array.Length == 0);
        }

    }
}
