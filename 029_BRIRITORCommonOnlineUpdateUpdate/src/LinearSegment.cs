/*
 * Models half-open ranges of long positions and a set of them, Group, that records which parts of
 * the number line are marked. The static helpers TestOverlap, Truncate, Intersect and Union do the
 * range arithmetic. Their instance overloads forward to them with this segment as the first range.
 * Group keeps segments in a SortedDictionary ordered by CompareTo. It finds gaps with a single
 * sweep in GetUnmarkedSegments and builds MarkRange on top of that. UnmarkRange splits segments
 * with Intersect and Truncate, and overlapping or touching segments are joined only when
 * MergeSegments is called. Both types convert to and from Jayrock JSON objects.
 */
using System;
using System.Collections.Generic;

using Jayrock.Json;
using BRIRITOR.Common.OnlineUpdate.UpdateCore;

namespace BRIRITOR.Common.OnlineUpdate.UpdateService {
    /// <summary>
    /// Start is inclusive and End exclusive, as HitTest and Size show. A segment with equal bounds
    /// is empty.
    /// </summary>
    class LinearSegment: IComparable<LinearSegment> {
        //#################################################
        //  Fields
        //#################################################
        private long _start;
        private long _end;

        /// <summary>
        /// Shared zero-size result that Intersect and Union return when the ranges do not meet.
        /// Group checks Size rather than identity.
        /// </summary>
        public static readonly LinearSegment Empty = new LinearSegment(0, 0);
        /// <summary>
        /// Shared zero-length result returned when nothing remains or the requested range is empty.
        /// </summary>
        static readonly LinearSegment[] EmptySegmentArray = new LinearSegment[0];
        public enum OverlapResult {
            None = 0,
            Front = 1,
            End = 2,
            Full = 3,
            Inner = 4
        }

        //#################################################
        //  Static Functions
        //#################################################
        public static LinearSegment[] Truncate(long startRange1, long endRange1, long startRange2, long endRange2) {
            if (startRange1 > endRange1 || startRange2 > endRange2) {
                throw new ArgumentException("Start range must be less than or equal to end range.");
            }
            // The arguments are swapped, so the result describes range2 relative to range1: Full
            // means range2 covers range1, Inner that it lies strictly inside, End that it covers
            // range1's tail, Front its head. With range1 [0,10): [3,5) leaves [0,3) and [5,10);
            // [5,15) leaves [0,5); [-5,3) leaves [3,10); [10,20) only touches, so [0,10) returns
            // whole.
            switch (TestOverlap(startRange2, endRange2, startRange1, endRange1)) {
                // An empty range2 strictly inside range1, such as [5,5) in [0,10), also lands here
                // and splits range1 into [0,5) and [5,10).
                case OverlapResult.Inner:
                    if (startRange1 == startRange2) {
                        // Range2 has overlapped the head part of range1.
                        // This means the remains of range1 are only the
                        // latter fraction of range1.
                        return new LinearSegment[] {
                                new LinearSegment(endRange2, endRange1) };
                    }
                    else if (endRange2 == endRange1) {
                        // Range2 has overlapped the trailing part of range1.
                        // This means the remains of range1 are only the
                        // front fraction of range1.
                        return new LinearSegment[] {
                                new LinearSegment(startRange1, startRange2) };
                    }
                    else {
                        // Range2 has overlapped the middle part of range1.
                        // This means the remains of range1 are the
                        // front and latter fractions of range1.
                        return new LinearSegment[] {
                                new LinearSegment(startRange1, startRange2),
                                new LinearSegment(endRange2, endRange1) };
                    }
                case OverlapResult.End:
                    // The range2 has overlapped the latter part of range1.
                    // This means the remains of range1 are only 
                    // the front fration of range1.
                    return new LinearSegment[] {
                            new LinearSegment(startRange1, startRange2) };
                case OverlapResult.Front:
                    // The range2 has overlapped the front part of range1.
                    // This means the remains of range1 are only 
                    // the latter fration of range1.
                    return new LinearSegment[] {
                            new LinearSegment(endRange2, endRange1) };
                case OverlapResult.Full:
                    // The range2 has overlapped the entire range1.
                    // This means range1 has no remains.
                    return EmptySegmentArray;
                case OverlapResult.None:
                default:
                    // There is no range overlap.
                    return new LinearSegment[] { new LinearSegment(startRange1, endRange1) };
            }
        }
        static public LinearSegment Intersect(long startRange1, long endRange1, long startRange2, long endRange2) {
            if (startRange1 > endRange1 || startRange2 > endRange2) {
                throw new ArgumentException("Start range must be less than or equal to end range.");
            }

            // Strict comparisons mean ranges that only touch, such as [0,5) and [5,8), give Empty.
            // [0,5) and [3,8) give [3,5).
            if (startRange1 < endRange2 && startRange2 < endRange1) {
                return new LinearSegment(Math.Max(startRange1, startRange2), Math.Min(endRange1, endRange2));
            }
            else {
                return Empty;
            }
        }
        static public LinearSegment Union(long startRange1, long endRange1, long startRange2, long endRange2) {
            if (startRange1 > endRange1 || startRange2 > endRange2) {
                throw new ArgumentException("Start range must be less than or equal to end range.");
            }

            // Non-strict comparisons let touching ranges join, so [0,5) and [5,8) give [0,8).
            // Ranges with a gap, such as [0,5) and [6,8), give Empty rather than two pieces.
            if (startRange1 <= endRange2 && startRange2 <= endRange1) {
                return new LinearSegment(Math.Min(startRange1, startRange2), Math.Max(endRange1, endRange2));
            }
            else {
                return Empty;
            }
        }
        /// <summary>
        /// The result is read from range1's side, and the tests run in order, so the first match
        /// wins.
        /// </summary>
        static public OverlapResult TestOverlap(long startRange1, long endRange1, long startRange2, long endRange2) {
            if (startRange1 > endRange1 || startRange2 > endRange2) {
                throw new ArgumentException("Start range must be less than or equal to end range.");
            }
            // range1 contains range2, as with [0,10) and [3,5). Identical ranges land here too.
            if (startRange1 <= startRange2 && endRange2 <= endRange1) {
                return OverlapResult.Full;
            }
            // range2 extends past range1 on both sides.
            if (startRange2 < startRange1 && endRange1 < endRange2) {
                return OverlapResult.Inner;
            }
            // range2 starts before range1 and ends inside or at the end of it, as with [0,10)
            // against [-5,3).
            if (startRange2 < startRange1 && startRange1 < endRange2) {
                return OverlapResult.End;
            }
            // range2 starts at or after range1's start, inside it, and ends beyond it, as with
            // [0,10) against [5,15). [0,4) against [0,10) also lands here, even though range2
            // covers all of range1.
            if (startRange2 < endRange1 && endRange1 < endRange2) {
                return OverlapResult.Front;
            }

            // No shared interior: the ranges are disjoint or only touch, as with [0,5) and [5,8).
            return OverlapResult.None;
        }

        //#################################################
        //  Constructor/Destructor
        //#################################################
        public LinearSegment(long start, long end) {
            // Equal bounds are allowed and make an empty segment.
            if (start > end) {
                throw new ArgumentException("Start range must be less than or equal to end range.");
            }

            _start = start;
            _end = end;
        }

        //#################################################
        //  Properties
        //#################################################
        public long Start {
            get { return _start; }
        }
        public long End {
            get { return _end; }
        }
        public long Size {
            get { return _end - _start; }
        }
        
        //#################################################
        //  Instance Methods
        //#################################################
        public LinearSegment[] Truncate(LinearSegment segment) {
            // This segment is passed as range1, so the result is what remains of it after removing
            // the argument.
            if (segment == null) { throw new ArgumentNullException("segment"); }

            return Truncate(_start, _end, segment.Start, segment.End);
        }
        public LinearSegment[] Truncate(long startRange, long endRange) {
            return Truncate(_start, _end, startRange, endRange);
        }
        public LinearSegment Intersect(LinearSegment segment) {
            if (segment == null) { throw new ArgumentNullException("segment"); }

            return Intersect(_start, _end, segment.Start, segment.End);
        }
        public LinearSegment Intersect(long startRange, long endRange) {
            return Intersect(_start, _end, startRange, endRange);
        }
        public LinearSegment Union(LinearSegment segment) {
            if (segment == null) { throw new ArgumentNullException("segment"); }

            return Union(_start, _end, segment.Start, segment.End);
        }
        public LinearSegment Union(long startRange, long endRange) {
            return Union(_start, _end, startRange, endRange);
        }
        /// <summary>
        /// The result is read from this segment's side; for example, Full means this segment
        /// contains the argument.
        /// </summary>
        public OverlapResult TestOverlap(LinearSegment segment) {
            if (segment == null) { throw new ArgumentNullException("segment"); }

            return TestOverlap(_start, _end, segment.Start, segment.End);
        }
        public OverlapResult TestOverlap(long startRange, long endRange) {
            return TestOverlap(_start, _end, startRange, endRange);
        }
        /// <summary>
        /// [3,5) contains 3 and 4 but not 5.
        /// </summary>
        public bool HitTest(long position) {
            return _start <= position && position < _end;
        }

        //#################################################
        //  JSON Serialization
        //#################################################
        public LinearSegment(JsonObject jsonObj) {
            if (jsonObj == null) { throw new ArgumentNullException("jsonObj"); }

            // Reads the same Start and End names that ToJson writes.
            _start = JsonUtil.GetJsonElement<JsonNumber>(jsonObj, "Start").ToInt64();
            _end = JsonUtil.GetJsonElement<JsonNumber>(jsonObj, "End").ToInt64();
        }
        /// <summary>
        /// Private, but Group.ToJson can still call it because a nested type may use its enclosing
        /// type's private members.
        /// </summary>
        JsonObject ToJson() {
            return new JsonObject {
                    { "Start", _start },
                    { "End", _end }
                };
        }

        //#################################################
        //  IComparable<LinearSegment>
        //#################################################
        public int CompareTo(LinearSegment other) {
            // Orders by Start ascending, then End descending, so [0,10) sorts before [0,5) and
            // both before [2,3). The result is zero only when both bounds match, which is what
            // makes two segments the same key in Group's SortedDictionary.
            if (other == null) { throw new ArgumentNullException("segment"); }
            if (_start < other._start) { return -1; }
            if (_start > other._start) { return 1; }
            
            //---------------------------------------------
            // [ ] In this case segments with larger length 
            //      should appear at first.
            //---------------------------------------------
            if (_end > other._end) { return -1; }
            if (_end < other._end) { return 1; }
            return 0;
        }

        //#################################################
        //  Group class
        //#################################################
        public class Group : System.Collections.Generic.IEnumerable<LinearSegment> {
            //#################################################
            //  Instance Fields
            //#################################################
            private SortedDictionary<LinearSegment, object> _segmentList
                        = new SortedDictionary<LinearSegment, object>();

            //#################################################
            //  Properties
            //#################################################
            public int SegmentCount {
                // Counts stored segments, which may overlap or touch until MergeSegments runs, so
                // this is not the number of disjoint runs.
                get { return _segmentList.Count; }
            }

            //#################################################
            //  Constructor/Destructor
            //#################################################
            public Group() {
            }
            /// <summary>
            /// Follows AddSegments' rules for empty and duplicate segments.
            /// </summary>
            public Group(LinearSegment[] segments) {
                AddSegments(segments);
            }

            //#################################################
            //  Instance Methods
            //#################################################
            #region AddSegment/AddSegments

            /// <summary>
            /// Add a segment. Empty segments are ignored.
            /// </summary>
            public void AddSegment(LinearSegment segment) {
                if (segment == null) { throw new ArgumentNullException("segment"); }
                // Zero-size segments are dropped, and overlaps with stored segments are accepted
                // as they are. A segment whose Start and End match a stored one makes
                // SortedDictionary.Add throw ArgumentException.
                if (segment.Size > 0) {
                    lock (_segmentList) {
                        _segmentList.Add(segment, null);
                    }
                }
            }

            /// <summary>
            /// Add segments. Empty segments are ignored.
            /// </summary>
            public void AddSegments(LinearSegment[] segments) {
                if (segments == null) { throw new ArgumentNullException("segments"); }

                lock (_segmentList) {
                    // A null element throws NullReferenceException here. A duplicate throws
                    // partway through, leaving the earlier elements of the array added.
                    foreach (LinearSegment segment in segments) {
                        if (segment.Size > 0) {
                            _segmentList.Add(segment, null);
                        }
                    }
                }
            }
            #endregion

            #region MarkRange/UnmarkRange
            /// <summary>
            /// This function works like a marker that remarks a given range. 
            /// The overlaped segments that are not marked will become marked in results. 
            /// The segments that are already marked stay the same. 
            /// </summary>
            /// <param name="segmentRange"> Range to be marked. </param>
            /// <returns> A collection of newly marked segments. </returns>
            public LinearSegment[] MarkRange(LinearSegment segmentRange) {
                if (segmentRange == null) { throw new ArgumentNullException("segmentRange"); }
                return MarkRange(segmentRange.Start, segmentRange.End);
            }

            /// <summary>
            /// This function works like a marker that remarks a given range. 
            /// The overlaped segments that are not marked will become marked in results. 
            /// The segments that are already marked stay the same. 
            /// </summary>
            /// <returns> A collection of newly marked segments. </returns>
            public LinearSegment[] MarkRange(long startRange, long endRange) {
                // Adds only the gaps of the range that GetUnmarkedSegments finds, so no added
                // piece overlaps or duplicates a stored one. The pieces stay separate from their
                // neighbours until MergeSegments runs. For example, with [0,5) and [8,10) marked,
                // MarkRange(3,12) adds and returns [5,8) and [10,12).
                if (startRange > endRange) {
                    throw new ArgumentException("Start range must be less than or equal to end range.");
                }
                if (startRange < endRange) {
                    lock (_segmentList) {
                        // GetUnmarkedSegments takes the same lock again, which a Monitor allows
                        // for the thread that already owns it. Holding the lock across both steps
                        // keeps the gaps current until they are added.
                        LinearSegment[] newlyMarkedSegments = GetUnmarkedSegments(startRange, endRange);
                        foreach (LinearSegment segment in newlyMarkedSegments) {
                            _segmentList.Add(segment, null);
                        }
                        return newlyMarkedSegments;
                    }
                }
                else {
                    return EmptySegmentArray;
                }
            }

            /// <summary>
            /// This function works like a marker that unmarks the given range. 
            /// The marked segments will become unmarked in results. 
            /// The unmarked segments stay the same. 
            /// </summary>
            /// <param name="segmentRange"> Range to be unmarked. </param>
            /// <returns> A collection of newly unmarked segments. </returns>
            public LinearSegment[] UnmarkRange(LinearSegment segmentRange) {
                if (segmentRange == null) { throw new ArgumentNullException("segmentRange"); }
                return UnmarkRange(segmentRange.Start, segmentRange.End);
            }

            /// <summary>
            /// Unmark a range.
            /// </summary>
            public LinearSegment[] UnmarkRange(long startRange, long endRange) {
                // Each stored segment that shares interior with the range is removed, its leftover
                // parts are put back, and the removed intersections are returned. For example,
                // with [0,10) marked, UnmarkRange(3,5) leaves [0,3) and [5,10) and returns [3,5).
                if (startRange > endRange) {
                    throw new ArgumentException("Start range must be less than or equal to end range.");
                }
                if (startRange < endRange) {
                    lock (_segmentList) {
                        List<LinearSegment> splitSegmentList = new List<LinearSegment>();
                        List<LinearSegment> removingSegmentList = new List<LinearSegment>();
                        List<LinearSegment> unmarkedSegmentList = new List<LinearSegment>();

                        // Changes are collected and applied after the loop, because a
                        // SortedDictionary enumerator throws if the dictionary changes during
                        // enumeration.
                        foreach (LinearSegment segment in _segmentList.Keys) {

                            LinearSegment intersectRange = LinearSegment.Intersect(startRange, endRange, segment.Start, segment.End);
                            // A segment that only touches the range gives Size 0 and is left
                            // alone. When the intersection equals the whole segment, CompareTo
                            // returns 0 and no remainder is added, so the segment simply
                            // disappears.
                            if (intersectRange.Size > 0) {

                                // Mark this intersection as unmarked.
                                unmarkedSegmentList.Add(intersectRange);

                                // Check if the range equals to the originally marked segment..
                                if (segment.CompareTo(intersectRange) != 0) {
                                    // Not equal. We need to update remain segments.
                                    splitSegmentList.AddRange(segment.Truncate(intersectRange));
                                }

                                // Remove this segment from the marked segment collection.
                                removingSegmentList.Add(segment);
                            }
                        }

                        // Update remains.
                        foreach (LinearSegment segment in removingSegmentList) {
                            _segmentList.Remove(segment);
                        }
                        // Remainders are added only after every removal, so none of them meets a
                        // key that is about to be removed.
                        foreach (LinearSegment segment in splitSegmentList) {
                            _segmentList.Add(segment, null);
                        }

                        // Pieces come back in stored order. If stored segments overlapped, the
                        // returned pieces can overlap as well.
                        return unmarkedSegmentList.ToArray();
                    }
                }
                else {
                    return EmptySegmentArray;
                }
            }
            public LinearSegment[] TrimEnd(long position) {
                // Unmarks everything from position onward, so with [0,10) marked, TrimEnd(6)
                // leaves [0,6) and returns [6,10). With position equal to long.MaxValue the range
                // is empty and nothing changes.
                return UnmarkRange(position, long.MaxValue);
            }

            #endregion

            #region MergeSegments
            /// <summary>
            /// Walks the segments in sorted order and folds each one into the current run when it
            /// is contained in it, overlaps it or touches it. For example, [0,5), [3,8), [8,10) and
            /// [12,15) become [0,10) and [12,15): [3,8) overlaps and gives [0,8), [8,10) touches
            /// and gives [0,10), and [12,15) starts a new run.
            /// </summary>
            public void MergeSegments() {
                lock (_segmentList) {
                    // The last kept segment or the union built so far. Because segments arrive in
                    // CompareTo order, each one starts at or after it.
                    LinearSegment targetSegment = null;
                    List<LinearSegment> mergedSegmentList = new List<LinearSegment>();
                    List<LinearSegment> removingSegmentList = new List<LinearSegment>();

                    foreach (LinearSegment segment in _segmentList.Keys) {
                        if (targetSegment != null) {
                            switch (targetSegment.TestOverlap(segment)) {
                                case OverlapResult.Full:
                                    // A segment inside the current run adds nothing and is
                                    // dropped.
                                    removingSegmentList.Add(segment);
                                    continue;
                                case OverlapResult.Inner:
                                    removingSegmentList.Add(targetSegment);
                                    targetSegment = segment;
                                    continue;
                                case OverlapResult.Front:
                                case OverlapResult.End:
                                    mergedSegmentList.Remove(targetSegment);
                                    // Both inputs are scheduled for removal, and the new union
                                    // replaces the previous one in mergedSegmentList, so a chain
                                    // of overlaps ends as a single entry.
                                    removingSegmentList.Add(targetSegment);
                                    removingSegmentList.Add(segment);
                                    mergedSegmentList.Add(targetSegment = targetSegment.Union(segment));
                                    continue;
                                case OverlapResult.None:
                                    // Touching segments are joined as well, since Union accepts
                                    // ranges that share an endpoint.
                                    if (targetSegment.End == segment.Start || segment.End == targetSegment.Start) {
                                        mergedSegmentList.Remove(targetSegment);
                                        removingSegmentList.Add(targetSegment);
                                        removingSegmentList.Add(segment);
                                        mergedSegmentList.Add(targetSegment = targetSegment.Union(segment));
                                        continue;
                                    }
                                    // A real gap falls through to start a new run with this
                                    // segment.
                                    break;
                            }
                        }

                        targetSegment = segment;
                    }

                    // Removals come before the adds. The removal list can also hold intermediate
                    // unions that were never stored, and SortedDictionary.Remove just returns
                    // false for those.
                    foreach (LinearSegment segment in removingSegmentList) {
                        _segmentList.Remove(segment);
                    }
                    foreach (LinearSegment segment in mergedSegmentList) {
                        _segmentList.Add(segment, null);
                    }
                }
            }
            #endregion
            #region GetMarkedSegments|GetUnmarkedSegments
            public LinearSegment[] GetMarkedSegments(LinearSegment segmentRange) {
                if (segmentRange == null) { throw new ArgumentNullException("segmentRange"); }
                return GetMarkedSegments(segmentRange.Start, segmentRange.End);
            }
            /// <summary>
            /// Returns each stored segment clipped to the range, in stored order. For example, with
            /// [0,5) and [8,10) marked, range [3,9) gives [3,5) and [8,9). Overlapping stored
            /// segments give overlapping results.
            /// </summary>
            public LinearSegment[] GetMarkedSegments(long startRange, long endRange) {
                if (startRange > endRange) {
                    throw new ArgumentException("Start range must be less than or equal to end range.");
                }
                if (startRange < endRange) {
                    lock (_segmentList) {
                        List<LinearSegment> unmarkedSegmentList = new List<LinearSegment>();
                        
                        foreach (LinearSegment segment in _segmentList.Keys) {

                            LinearSegment intersectRange = LinearSegment.Intersect(startRange, endRange, segment.Start, segment.End);
                            if (intersectRange.Size > 0) {

                                // Update remains.
                                unmarkedSegmentList.Add(intersectRange);
                            }
                        }

                        return unmarkedSegmentList.ToArray();
                    }
                }
                else {
                    return EmptySegmentArray;
                }
            }
            public LinearSegment[] GetUnmarkedSegments(LinearSegment segmentRange) {
                if (segmentRange == null) { throw new ArgumentNullException("segmentRange"); }
                return GetUnmarkedSegments(segmentRange.Start, segmentRange.End);
            }
            /// <summary>
            /// Sweeps the segments in order while start holds the furthest End seen so far. Each
            /// gap from start to the next segment's Start is clipped to the range and collected.
            /// </summary>
            public LinearSegment[] GetUnmarkedSegments(long startRange, long endRange) {
                if (startRange > endRange) {
                    throw new ArgumentException("Start range must be less than or equal to end range.");
                }
                if (startRange < endRange) {
                    lock (_segmentList) {
                        // long.MinValue makes everything before the first segment count as a gap.
                        long start = long.MinValue;
                        List<LinearSegment> newlyMarkedSegmentList = new List<LinearSegment>();
                        
                        foreach (LinearSegment segment in _segmentList.Keys) {

                            // Get overlapped range
                            if (start < segment.Start) {

                                LinearSegment intersectRange = LinearSegment.Intersect(startRange, endRange, start, segment.Start);

                                if (intersectRange.Size > 0) {
                                    // Mark this intersection as unmarked.
                                    newlyMarkedSegmentList.Add(intersectRange);
                                }
                            }

                            // Math.Max stops start from moving back when a segment ends inside an
                            // earlier one. For example, after [0,10), a following [2,4) leaves
                            // start at 10, so no false gap opens at 4.
                            start = Math.Max(start, segment.End);
                        }

                        // The final gap runs from the furthest End to long.MaxValue. It is skipped
                        // only when some segment ends at long.MaxValue.
                        if (start < long.MaxValue) {

                            LinearSegment intersectRange = LinearSegment.Intersect(startRange, endRange, start, long.MaxValue);
                            if (intersectRange.Size > 0) {
                                // Mark this intersection as unmarked.
                                newlyMarkedSegmentList.Add(intersectRange);
                            }
                        }

                        // With nothing marked, the whole range comes back as one segment.
                        return newlyMarkedSegmentList.ToArray();
                    }
                }
                else {
                    return EmptySegmentArray;
                }
            }
            #endregion
            #region HitTest
            /// <summary>
            /// Get the segment that contains <paramref name="position"/>.
            /// </summary>
            public LinearSegment HitTest(long position) {
                // Linear scan in sorted order, so with overlapping segments the one with the
                // lowest Start wins, and on a tie the longest. Returns null when no segment
                // contains the position.
                lock (_segmentList) {
                    foreach (LinearSegment segment in _segmentList.Keys) {
                        if (segment.HitTest(position)) {
                            return segment;
                        }
                    }
                    return null;
                }
            }
            #endregion

            //#################################################
            //  JSON Serialization
            //#################################################
            public Group(JsonObject jsonObj) {
                if (jsonObj == null) { throw new ArgumentNullException("jsonObj"); }

                JsonArray segmentList = JsonUtil.GetNullableJsonElement<JsonArray>(jsonObj, "Segments", false);
                // When JsonUtil gives null for Segments, the group stays empty.
                if (segmentList != null) {
                    foreach (JsonObject segmentJsonObj in segmentList) {
                        // Entries are added directly, so zero-size segments are kept as read and a
                        // repeated Start/End pair makes Add throw.
                        _segmentList.Add(new LinearSegment(segmentJsonObj), null);
                    }
                }
            }
            /// <summary>
            /// Writes the segments in sorted order under the lock, in the shape the JSON
            /// constructor reads back.
            /// </summary>
            public JsonObject ToJson() {
                JsonArray segmentList = new JsonArray();
                lock (_segmentList) {
                    foreach (LinearSegment segment in _segmentList.Keys) {
                        segmentList.Add(segment.ToJson());
                    }
                }
                return new JsonObject { { "Segments", segmentList } };
            }

            //#################################################
            //  IEnumerable<LinearSegment>
            //#################################################
            public IEnumerator<LinearSegment> GetEnumerator() {
                // Yields the segments in CompareTo order without taking the lock. Changing the
                // group during enumeration makes the enumerator throw InvalidOperationException.
                return _segmentList.Keys.GetEnumerator();
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return _segmentList.Keys.GetEnumerator();
            }
        }
    }
}
