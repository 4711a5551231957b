/*
 * Draws a polyline as a UI graphic by building one quad per segment into the canvas mesh, with no
 * joins between quads. Points flagged as gaps start a new run (streak) without drawing the segment
 * that leads into them. OnPopulateMesh first calls CalculateLengths, which fills per-point
 * cumulative length lists. It then uses those lists to set the u texture coordinate according to
 * textureMode. AddPoint and AddGap only append to the list, so Redraw or another dirtying call is
 * needed to rebuild the mesh. ClearPoints empties the list and marks the graphic dirty itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Framework.UI
{
    [ExecuteInEditMode]
    public class UILineRenderer : MaskableGraphic
    {
        [Serializable]
        public struct Point
        {
            /// <summary>
            /// A gap point begins a new streak: the segment ending at it is not drawn, and the next
            /// segment starts from it.
            /// </summary>
            public bool gap;
            public Vector2 point;
        }

        /// <summary>
        /// Each vertex is offset by width on both sides of the segment, so the drawn line is twice
        /// this value thick.
        /// </summary>
        [Range(0.5f, 100f)]
        public float width = 1;

        /// <summary>
        /// PerSection has no branch of its own in OnPopulateMesh; it falls into the default branch,
        /// which maps u from 0 to 1 on every segment.
        /// </summary>
        public enum TextureMode
        {
            Fill,
            Stretch,
            PerSection,
            StretchBetweenGaps
        }

        public TextureMode textureMode;

        /// <summary>
        /// Running sums left after CalculateLengths: one over every segment, including the closing
        /// one back to point 0, and one that skips segments ending at a gap point.
        /// </summary>
        private float _totalLengthFromStart;
        private float _totalLengthFromStartNoGaps;

        [Range(0f, 1f)]
        public float textureScale = 1;

        /// <summary>
        /// When the first point is not a gap, the streak that reaches the end of the list and the
        /// streak at the start are textured as one continuous run across the end-to-start seam.
        /// </summary>
        public bool loopEndStartStreak = true;

        [SerializeField]
        private List<Point> _points = new List<Point>();

        /// <summary>
        /// After CalculateLengths each list holds one entry per point plus a final entry for the
        /// wrap back to point 0; entry i belongs to point i.
        /// </summary>
        private readonly List<float> _lengthFromStart = new List<float>();
        private readonly List<float> _lengthFromStartNoGaps = new List<float>();
        private readonly List<float> _lengthBetweenGapsNormalized = new List<float>();

        public void AddPoint(float x, float y)
        {
            AddPoint(new Vector2(x, y));
        }

        public void AddGap(float x, float y)
        {
            AddGap(new Vector2(x, y));
        }

        public void AddPoint(Vector2 point)
        {
            _points.Add(new Point() { point = point });
        }

        public void AddGap(Vector2 point)
        {
            _points.Add(new Point() { point = point, gap = true });
        }

        public void Redraw()
        {
            SetAllDirty();
        }

        public void ClearPoints()
        {
            _points.Clear();

            SetAllDirty();
        }

        /// <summary>
        /// Sums segment lengths forward from startIndex until the next gap point, which is
        /// excluded; the result is the length of the streak that begins at startIndex.
        /// </summary>
        private float FindStreakLength(int startIndex)
        {
            float length = 0;
            Vector2 p1 = _points[startIndex].point;
            for (int i = startIndex + 1; i < _points.Count; i++)
            {
                Point p2 = _points[i];

                if (i != startIndex && p2.gap)
                {
                    break;
                }

                length += Vector2.Distance(p1, p2.point);
                p1 = p2.point;
            }

            return length;
        }

        /// <summary>
        /// Sums segment lengths backward from startIndex, including the segment to the first gap
        /// point met, which is where that streak starts; if no gap is met, it runs to point 0.
        /// </summary>
        private float FindStreakLengthBackward(int startIndex)
        {
            float length = 0;
            Vector2 p1 = _points[startIndex].point;
            for (int i = startIndex - 1; i >= 0; i--)
            {
                Point p2 = _points[i];

                length += Vector2.Distance(p1, p2.point);

                if (p2.gap)
                {
                    break;
                }

                p1 = p2.point;
            }

            return length;
        }

        /// <summary>
        /// Fills the length lists that OnPopulateMesh reads, and in StretchBetweenGaps mode a
        /// normalized position per point along its own streak. Example with loop off, A(0,0),
        /// B(10,0), gap C(20,0), D(30,0), E(50,0): the first streak is 10 long, so A gets 0 and B
        /// gets 1. C gets 0, and the C-to-E streak is 30 long, so D gets 10/30 = 0.33 and E gets
        /// 30/30 = 1.
        /// </summary>
        private void CalculateLengths()
        {
            _lengthFromStart.Clear();
            _lengthFromStartNoGaps.Clear();

            _lengthFromStart.Add(0);
            _lengthFromStartNoGaps.Add(0);

            _totalLengthFromStart = 0;
            _totalLengthFromStartNoGaps = 0;

            // Reads point 0 without a count check; OnPopulateMesh only calls this with at least
            // two points.
            Point lastPoint = _points[0];

            float streakLength = 0;
            float streakStart = 0;
            bool calcThisStreak = false;
            float endStartStreakLength = 0;
            if (textureMode == TextureMode.StretchBetweenGaps)
            {
                _lengthBetweenGapsNormalized.Clear();

                // Proccess the initial gap
                if (!lastPoint.gap)
                {
                    calcThisStreak = true;
                    streakStart = 0;

                    if (loopEndStartStreak)
                    {
                        // Joined run: the head streak starts at minus the tail length, so point 0
                        // gets tail/(tail + head). The tail streak later runs from 0 up to that
                        // same value, which keeps u continuous across the seam.
                        var addedLength = FindStreakLengthBackward(_points.Count - 1);
                        streakStart -= addedLength;
                        
                        streakLength = FindStreakLength(0) + addedLength;
                        endStartStreakLength = streakLength;
                        _lengthBetweenGapsNormalized.Add(addedLength / endStartStreakLength);
                    }
                    else
                    {
                        streakLength = FindStreakLength(0);
                        _lengthBetweenGapsNormalized.Add(0);
                    }
                }
                else
                {
                    _lengthBetweenGapsNormalized.Add(0);
                }
            }

            // Runs to Count inclusive, so the last pass measures the closing segment from the last
            // point back to point 0 (index Count % Count).
            for (int i = 1; i < _points.Count + 1; i++)
            {
                Point p = _points[i % _points.Count];

                var distance = Vector2.Distance(lastPoint.point, p.point);
                lastPoint = p;

                _totalLengthFromStart += distance;

                // The distance into a gap point is the undrawn move, so it is left out of the
                // no-gaps total.
                if (!p.gap)
                {
                    _totalLengthFromStartNoGaps += distance;
                }

                _lengthFromStart.Add(_totalLengthFromStart);
                _lengthFromStartNoGaps.Add(_totalLengthFromStartNoGaps);



                // Calculate between gaps texture normalized lengths
                if (textureMode == TextureMode.StretchBetweenGaps)
                {
                    if (p.gap)
                    {
                        if (calcThisStreak)
                        {
                            // A gap ends the running streak, so the previous point is set to
                            // exactly 1 and float drift cannot leave the streak's end short of the
                            // texture edge.
                            _lengthBetweenGapsNormalized[i - 1] = 1;
                            _lengthBetweenGapsNormalized.Add(0);
                            calcThisStreak = false;
                            streakStart = _totalLengthFromStart;
                        }
                        else
                        {
                            _lengthBetweenGapsNormalized.Add(0);
                            streakStart = _totalLengthFromStart;
                        }
                    }
                    else
                    {
                        if (calcThisStreak)
                        {
                            // Streak length
                            float l = (_totalLengthFromStart - streakStart);

                            // Streak total length
                            float tl = streakLength;

                            // Normalized length to the texture
                            l /= tl;

                            _lengthBetweenGapsNormalized.Add(l);
                        }
                        else
                        {
                            // First drawn point after a gap: the streak length is measured from
                            // the gap point at i - 1, and from here on the following points reuse
                            // it.
                            streakLength = FindStreakLength(i - 1);

                            // Streak length
                            float l = (_totalLengthFromStart - streakStart);

                            // Streak total length
                            float tl = streakLength;

                            // Normalized length to the texture; a streak running to the end of the list
                            // shares the joined length with the head streak for all its points
                            if(loopEndStartStreak == true && !_points[0].gap && _points.FindIndex(i, q => q.gap) < 0)
                            {
                                tl = streakLength = endStartStreakLength;
                            }
                            l /= tl;

                            _lengthBetweenGapsNormalized.Add(l);

                            // Once the first streak length is found do the same as above
                            calcThisStreak = true;
                        }
                    }
                }
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            // A segment needs two points; with fewer the mesh is left cleared.
            if (_points.Count < 2)
            {
                return;
            }

            CalculateLengths();

            // Skips leading gap points so the first drawn segment starts at a real point; if every
            // point is a gap, nothing is drawn.
            int start = -1;
            do
            {
                start++;
            } while (start < _points.Count && _points[start].gap);


            Point lastPoint;

            if (start == _points.Count)
            {
                return;
            }
            else
            {
                lastPoint = _points[start];
            }

            int index = 0;
            // Inverse of the length up to the last point, so Stretch maps the whole path, including
            // gaps, onto u 0..1; the wrap-around entry is not drawn.
            float inverseTotalLength = 1/_lengthFromStart[_points.Count - 1];
            for (int i = start + 1; i < _points.Count; i++)
            {
                Point p = _points[i];

                // A gap point moves the pen without drawing, and the next segment starts from it.
                if (p.gap)
                {
                    lastPoint = p;
                    continue;
                }

                // The direction scaled to width, turned by 90 degrees, gives n; the quad's corners
                // sit at each end offset by minus and plus n.
                Vector2 d = p.point - lastPoint.point;
                d.Normalize();
                d *= width;
                Vector2 n = new Vector2(-d.y, d.x);

                UIVertex[] verts = new UIVertex[4];

                verts[0].position = new Vector3(lastPoint.point.x - n.x, lastPoint.point.y - n.y);
                verts[1].position = new Vector3(p.point.x - n.x, p.point.y - n.y);
                verts[2].position = new Vector3(p.point.x + n.x, p.point.y + n.y);
                verts[3].position = new Vector3(lastPoint.point.x + n.x, lastPoint.point.y + n.y);

                verts[0].color = color;
                verts[1].color = color;
                verts[2].color = color;
                verts[3].color = color;

                if (textureMode == TextureMode.Stretch)
                {
                    // Stretch texture across the whole geometry, this not taking into account the gaps
                    float rectSizeRelativeToTexture1 = _lengthFromStart[i - 1] * inverseTotalLength;
                    float rectSizeRelativeToTexture2 = _lengthFromStart[i] * inverseTotalLength;

                    verts[0].uv0 = new Vector2(rectSizeRelativeToTexture1, 0);
                    verts[1].uv0 = new Vector2(rectSizeRelativeToTexture2, 0);
                    verts[2].uv0 = new Vector2(rectSizeRelativeToTexture2, 1);
                    verts[3].uv0 = new Vector2(rectSizeRelativeToTexture1, 1);
                }
                else if (textureMode == TextureMode.Fill)
                {
                    // u grows with distance along the path times textureScale; with scale 0.1, a
                    // 10-unit segment spans one texture width, and how u beyond 1 looks depends on
                    // the texture's wrap mode.
                    float rectSizeRelativeToTexture1 = _lengthFromStart[i - 1] * textureScale;
                    float rectSizeRelativeToTexture2 = _lengthFromStart[i] * textureScale;

                    verts[0].uv0 = new Vector2(rectSizeRelativeToTexture1, 0);
                    verts[1].uv0 = new Vector2(rectSizeRelativeToTexture2, 0);
                    verts[2].uv0 = new Vector2(rectSizeRelativeToTexture2, 1);
                    verts[3].uv0 = new Vector2(rectSizeRelativeToTexture1, 1);
                }
                else if (textureMode == TextureMode.StretchBetweenGaps)
                {
                    // Stretch texture across every stretch between gaps, this not taking into account the gaps

                    var sc1 = _lengthBetweenGapsNormalized[i - 1];
                    var sc2 = _lengthBetweenGapsNormalized[i];

                    // sc1 and sc2 are the normalized streak positions of the segment's two ends,
                    // so each streak spans u from 0 to 1 whatever its length.
                    verts[0].uv0 = new Vector2(sc1, 0);
                    verts[1].uv0 = new Vector2(sc2, 0);
                    verts[2].uv0 = new Vector2(sc2, 1);
                    verts[3].uv0 = new Vector2(sc1, 1);
                }
                else
                {
                    // PerSection and any other mode stretch the full texture over each single
                    // segment.
                    verts[0].uv0 = new Vector2(0, 0);
                    verts[1].uv0 = new Vector2(1, 0);
                    verts[2].uv0 = new Vector2(1, 1);
                    verts[3].uv0 = new Vector2(0, 1);
                }

                for (int j = 0; j < 4; j++)
                {
                    vh.AddVert(verts[j]);
                }

                // Two triangles per quad over the four vertices just added; index advances by 4 so
                // every quad uses its own vertices.
                vh.AddTriangle(index, index + 1, index + 2);
                vh.AddTriangle(index, index + 2, index + 3);

                index += 4;

                lastPoint = p;
            }
        }
    }
}
