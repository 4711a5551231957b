/*
 * Builds a ribbon mesh behind a moving transform and rebuilds it every LateUpdate. While emitting,
 * the last section of the current trail follows the transform, and a copy of it is appended
 * whenever it has moved far enough from the section before it. When emission stops, the current
 * trail joins the list of finished trails, which then only age and fade. Each frame, UpdateTrail
 * ages, moves and measures every trail's sections, and GenerateTrailVertices turns each section
 * into two vertices and joins neighbouring pairs into quads in shared buffers, which are written
 * into one dynamic mesh. Sections and trails are recycled through static pools shared by every
 * instance.
 */
namespace Framework.Graphics
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Rendering;
    using Framework.Utils;

    /// <summary>
    /// The component also runs in the editor, so Awake and LateUpdate build the mesh outside play
    /// mode too.
    /// </summary>
    [ExecuteInEditMode]
    public class TrailRendererEx : MonoBehaviour
    {
        /// <summary>
        /// Initial capacity of the vertex, normal, color and UV lists; the index list gets three
        /// times this.
        /// </summary>
        protected const int START_BUFFER_CAPACITY = 128;

        [Tooltip("Trails can rotate to face their transform or the camera")]
        [SerializeField]
        protected Facing _facing = Facing.Local;
        /// <summary>
        /// Squared form of _minSectionSize, set only in Awake, so that AddEmitterAsSection can
        /// compare against sqrMagnitude without a square root.
        /// </summary>
        protected float _minSectionSizeSqr;
        [SerializeField]
        protected float _maxTotalLength;
        [SerializeField]
        protected bool _calculateNormals;
        [SerializeField]
        protected Material _material;
        [SerializeField]
        protected TextureMode _textureMode = TextureMode.StretchedOverLength;
        [SerializeField]
        protected WorldSpace2DAxis _worldSpaceTextureAxis = WorldSpace2DAxis.XY;
        [SerializeField]
        protected Gradient _colorOverLife;
        [SerializeField]
        protected int _sortingOrder;
        [SerializeField]
        protected ShadowCastingMode _shadowCastingMode = ShadowCastingMode.Off;
        [SerializeField]
        protected bool _receiveShadows;
        [SerializeField]
        protected bool _dynamicOccludee;
        [SerializeField]
        protected LightProbeUsage _lightProbeUsage;
        [SerializeField]
        protected ReflectionProbeUsage _reflectionProbeUsage;
        [SerializeField]
        protected bool _enableSinWidth;
        [SerializeField]
        protected bool _enableSinOffset;
        [SerializeField]
        protected bool _enableRandomWidth;
        [SerializeField]
        protected bool _enableRandomOffset;
        [SerializeField]
        protected float _randomOffset;
        [SerializeField]
        private bool _emitting = true;
        [SerializeField]
        protected float _minSectionSize = 0.2f;
        [SerializeField]
        protected float _sectionLifeTime = 0.7f;
        [SerializeField]
        protected float _widthMultiplier = 1f;
        [SerializeField]
        protected AnimationCurve _widthOverLife = new AnimationCurve(new Keyframe[2]
        {
            new Keyframe(0f, 1f),
            new Keyframe(1f, 0f)
        });
        [SerializeField]
        [Tooltip("Is texture anchored to the beginning of the trail or to the end")]
        protected bool _anchorPointAtTheBeginning = true;
        [SerializeField]
        protected float _textureScale = 1f;
        [SerializeField]
        protected bool _proportionalTextureScale = true;
        [SerializeField]
        protected string _sortingLayer = "Default";
        [SerializeField]
        protected MotionVectorGenerationMode _motionVectors = MotionVectorGenerationMode.Object;
        [SerializeField]
        protected Vector3 _gravity = Vector3.zero;
        [SerializeField]
        protected bool _enableSmoothing = true;
        [SerializeField]
        protected float _smoothDuration = 0.05f;
        [SerializeField]
        protected float _smoothStrength = 0.3f;
        [SerializeField]
        protected float _sinWidthSpeed = 2f;
        [SerializeField]
        protected float _sinWidthStrength = 1f;
        [SerializeField]
        protected float _sinOffsetSpeed = 2f;
        [SerializeField]
        protected float _sinOffsetStrength = 0.5f;
        [SerializeField]
        protected float _randomWidthMultiplier = 1f;

        /// <summary>
        /// Trail being emitted now; its last section is the emitter, which is moved to the
        /// transform each frame. It becomes null when emission stops and is taken from the pool
        /// again when emission resumes.
        /// </summary>
        protected Trail _currentTrail = new Trail();
        /// <summary>
        /// Trails that stopped emitting; they stay here until every section's lifetime has run out.
        /// </summary>
        protected List<Trail> _trails = new List<Trail>();
        /// <summary>
        /// Updated only when the transform has moved more than 0.1 units since the stored value, so
        /// slow motion builds up until it passes that threshold.
        /// </summary>
        private Vector3 _lastPosition = Vector3.zero;
        private Vector3 _moveDirection = Vector3.zero;
        /// <summary>
        /// Copied from transform.up each frame only in Local facing, and stored as the normal of
        /// new sections.
        /// </summary>
        private Vector3 _transformUp;

        public bool Emitting
        {
            get { return _emitting; }
            set { _emitting = value; }
        }
        [SerializeField]
        private float _alpha = 1;
        public float Alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }
        protected Mesh _mesh;
        protected MeshFilter _meshFilter;

        /// <summary>
        /// Frame buffers that are cleared and refilled in LateUpdate and handed to the mesh;
        /// vertices are in the transform's local space.
        /// </summary>
        protected List<Vector3> _vertices;
        protected List<Vector3> _normals;
        protected List<int> _indices;
        protected List<Color> _colors;
        protected List<Vector2> _uvs;

        //Cache trails sections and trails
        protected class TrailsPool
        {
            /// <summary>
            /// Static, so pooled objects pass between every TrailRendererEx in the scene. Popped
            /// objects are not reset; callers overwrite their fields through Copy or
            /// SetSectionModificatorValues.
            /// </summary>
            protected static Stack<TrailSection> _sectionsPool = new Stack<TrailSection>(32);
            protected static Stack<Trail> _trailsPool = new Stack<Trail>(4);

            public static Trail GetTrail()
            {
                Trail t;

                if (_trailsPool.Count > 0)
                {
                    t = _trailsPool.Pop();
                }
                else
                {
                    t = new Trail();
                }

                return t;
            }

            /// <summary>
            /// Returns the trail and, through Trail.Dispose, all of its sections to their pools,
            /// leaving the trail empty with zero length.
            /// </summary>
            public static void Dispose(Trail trail)
            {
                _trailsPool.Push(trail);
                trail.Dispose();
            }

            public static TrailSection GetTrailSection()
            {
                TrailSection ts;

                if (_sectionsPool.Count > 0)
                {
                    ts = _sectionsPool.Pop();
                }
                else
                {
                    ts = new TrailSection();
                }

                return ts;
            }

            public static void Dispose(TrailSection section)
            {
                _sectionsPool.Push(section);
            }
        }

        [System.Serializable]
        public enum Facing
        {
            Local,
            View
        }

        [System.Serializable]
        public enum TextureMode
        {
            StretchedOverLength,
            FixedPerSection,
            WorldSpace
        }
        [System.Serializable]
        public enum WorldSpace2DAxis
        {
            XY, XZ, YZ
        }

        protected class Trail
        {
            /// <summary>
            /// Ordered from oldest, at index 0, to newest; in the current trail the last entry is
            /// the emitter.
            /// </summary>
            public List<TrailSection> sections = new List<TrailSection>(8);
            public float totalLength = 0;
            /// <summary>
            /// Cumulative length from the oldest section up to each section, starting with 0 for
            /// section 0; it is rebuilt in UpdateTrail and read by GenerateTrailVertices.
            /// </summary>
            public List<float> totalLengthPerSection = new List<float>(8);
            public TrailSection GetLastLastSection()
            {
                if (sections.Count < 2)
                {
                    return null;
                }

                return sections[sections.Count - 2];
            }
            public void RemoveSection(int index)
            {
                TrailsPool.Dispose(sections[index]);
                sections.RemoveAt(index);
            }
            public void Dispose()
            {
                foreach (var section in sections)
                {
                    TrailsPool.Dispose(section);
                }

                sections.Clear();
                totalLengthPerSection.Clear();
                totalLength = 0f;
            }
            /// <summary>
            /// The direction runs from the neighbour before to the neighbour after, clamped at both
            /// ends, so end sections use themselves and their single neighbour. Crossing it with
            /// the up vector (the section normal in Local, or the vector towards the main camera in
            /// View) gives the unit sideways vector. Fewer than two sections gives zero, which
            /// collapses the ribbon.
            /// </summary>
            public Vector3 GetRightVectorAtSection(int index, Facing facing, Vector3 moveDirection)
            {
                if (this.sections.Count < 2)
                {
                    return Vector3.zero;
                }

                var s1 = this.sections[Mathf.Max(index - 1, 0)];
                var s2 = this.sections[Mathf.Min(index + 1, this.sections.Count - 1)];
                var direction = s2.position - s1.position;
                Vector3 upDirection;

                var section = this.sections[index];

                switch (facing)
                {
                    case Facing.Local:
                        upDirection = section.normal;
                        break;
                    default:
                    case Facing.View:
                        upDirection = Camera.main.transform.position - section.position;
                        break;
                }

                return Vector3.Cross(upDirection, direction).normalized;
            }
        }
        protected class TrailSection
        {
            public Vector3 position;
            public Vector3 normal;
            public float alpha;
            public float lifeTime;
            public float smoothingLifeTime;
            public float u;
            public float offset;
            public float width = 1f;

            public void Copy(TrailSection src)
            {
                position = src.position;
                normal = src.normal;
                alpha = src.alpha;
                lifeTime = src.lifeTime;
                smoothingLifeTime = src.smoothingLifeTime;
                u = src.u;
                width = src.width;
                offset = src.offset;
            }
        }

        /// <summary>
        /// The current trail is emptied but kept, while finished trails go back to the pool.
        /// </summary>
        public void Clear()
        {
            if (_currentTrail != null)
            {
                _currentTrail.Dispose();
            }

            for (var i = 0; i < _trails.Count; i++)
            {
                TrailsPool.Dispose(_trails[i]);
            }

            _trails.Clear();
        }
        public bool IsEmpty()
        {
            // Empty only when there are no finished trails and the current trail is null or has no
            // sections.
            return !(_trails.Count > 0 ||
                (_currentTrail != null && _currentTrail.sections.Count > 0));
        }
        private void Awake()
        {
            // Creates the renderer, filter, mesh and buffers before the first LateUpdate uses
            // them.
            PrepareBuffers();
            _minSectionSizeSqr = _minSectionSize * _minSectionSize;
        }
        private void PrepareBuffers()
        {
            MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }

            meshRenderer.sharedMaterial = _material;

            _meshFilter = gameObject.GetComponent<MeshFilter>();
            if (_meshFilter == null)
            {
                _meshFilter = gameObject.AddComponent<MeshFilter>();
            }
            // A new Mesh is created on each call. MarkDynamic tells Unity that it is rewritten
            // every frame.
            _meshFilter.sharedMesh = _mesh = new Mesh();
            _mesh.name = "TrailRendererEx_" + gameObject.GetInstanceID();
            _mesh.MarkDynamic();

            meshRenderer.sortingLayerName = _sortingLayer;
            meshRenderer.sortingOrder = _sortingOrder;
            meshRenderer.shadowCastingMode = _shadowCastingMode;
            meshRenderer.receiveShadows = _receiveShadows;
            meshRenderer.allowOcclusionWhenDynamic = _dynamicOccludee;
            meshRenderer.motionVectorGenerationMode = _motionVectors;
            meshRenderer.lightProbeUsage = _lightProbeUsage;
            meshRenderer.reflectionProbeUsage = _reflectionProbeUsage;

            // Buffers are allocated once and kept when PrepareBuffers runs again.
            if (_vertices == null)
            {
                _vertices = new List<Vector3>(START_BUFFER_CAPACITY);
                _normals = new List<Vector3>(START_BUFFER_CAPACITY);
                _colors = new List<Color>(START_BUFFER_CAPACITY);
                _uvs = new List<Vector2>(START_BUFFER_CAPACITY);
                _indices = new List<int>(START_BUFFER_CAPACITY * 3);
            }
        }
        void Start()
        {
            _lastPosition = transform.position;
        }
        /// <summary>
        /// Moving _lastPosition together with the transform keeps the jump from counting as
        /// movement in the next LateUpdate.
        /// </summary>
        public void SetPosition(Vector3 position)
        {
            transform.position = position;
            _lastPosition = position;
        }
        /// <summary>
        /// Vertex and vertex+1 are the two sides of one section, and vertex+2 and vertex+3 are
        /// those of the next section. The triangles (0,1,3) and (0,3,2) cover the quad between
        /// them.
        /// </summary>
        private void AddQuad(int vertex)
        {
            _indices.Add(vertex + 0);
            _indices.Add(vertex + 1);
            _indices.Add(vertex + 3);
            _indices.Add(vertex + 0);
            _indices.Add(vertex + 3);
            _indices.Add(vertex + 2);
        }
        /// <summary>
        /// With random width enabled, each section gets a factor from RandomHelper.Float based on
        /// _randomWidthMultiplier; otherwise the factor is 1.
        /// </summary>
        protected float GetSectionWidth()
        {
            return _enableRandomWidth ? RandomHelper.Float(_randomWidthMultiplier) : 1f;
        }
        /// <summary>
        /// With random offset enabled, the sideways shift is drawn between -_randomOffset and
        /// _randomOffset; otherwise it is 0.
        /// </summary>
        protected float GetSectionOffset()
        {
            return _enableRandomOffset ? RandomHelper.RangeFull(-_randomOffset, _randomOffset) : 0f;
        }
        /// <summary>
        /// The coefficient is 1 at the oldest section and 0 at the newest, so the default curve (0
        /// to 1, 1 to 0) gives full width at the emitter, tapering to nothing at the tail.
        /// </summary>
        protected float GetWidthAtVertex(float distanceCoefficient)
        {
            return _widthOverLife.Evaluate((distanceCoefficient));
        }
        protected Color GetColorAtVertex(float distanceCoefficient)
        {
            return _colorOverLife.Evaluate(distanceCoefficient);
        }
        protected void SetSectionModificatorValues(TrailSection section)
        {
            section.lifeTime = _sectionLifeTime;
            section.smoothingLifeTime = _smoothDuration;
            section.width = GetSectionWidth();
            section.offset = GetSectionOffset();
            section.alpha = _alpha;
            section.normal = _transformUp;
        }
        /// <summary>
        /// Ensures the current trail has at least one section and returns the last one, which
        /// LateUpdate then places at the transform. A freshly made section gets its position there,
        /// not here.
        /// </summary>
        private TrailSection GetEmitterSection()
        {
            if (_currentTrail.sections.Count == 0)
            {
                var s = TrailsPool.GetTrailSection();
                SetSectionModificatorValues(s);
                _currentTrail.sections.Add(s);
            }

            return _currentTrail.sections[_currentTrail.sections.Count - 1];
        }
        /// <summary>
        /// The emitter is compared with the section before it. Once they are at least
        /// _minSectionSize apart, a copy with fresh lifetime and random values is appended, which
        /// becomes the new emitter while the old one stays where it is. With only one section,
        /// transform.forward (length 1) is used, so a size of 0.2 (squared 0.04) adds a second
        /// section at once.
        /// </summary>
        private void AddEmitterAsSection()
        {
            var llSection = _currentTrail.GetLastLastSection();
            var lastSection = GetEmitterSection();
            var direction = llSection != null ? (lastSection.position - llSection.position) : transform.forward;

            if (direction.sqrMagnitude >= _minSectionSizeSqr)
            {
                var ns = TrailsPool.GetTrailSection();
                ns.Copy(lastSection);
                SetSectionModificatorValues(ns);
                _currentTrail.sections.Add(ns);
            }
        }
        protected void AddVertex(Vector3 worldPosition, Vector3 normal, Color color, float distanceCoefficient, float u)
        {
            // The mesh belongs to this transform, so world positions and normals are converted to
            // local space.
            var position = transform.InverseTransformPoint(worldPosition);

            var bufferVertex = _vertices.Count;
            _vertices.Add(position);
            _colors.Add(color);
            if (_calculateNormals)
            {
                _normals.Add(transform.InverseTransformDirection(normal));
            }
            // Vertices are added in pairs, so even indices are one edge (V 0) and odd indices the
            // other (V 1).
            var odd = (bufferVertex % 2) == 1;
            switch (_textureMode)
            {
                case TextureMode.StretchedOverLength:

                    _uvs.Add(new Vector2(distanceCoefficient, odd ? 1 : 0));
                    break;
                case TextureMode.FixedPerSection:

                    _uvs.Add(new Vector2(u, odd ? 1 : 0));
                    break;
                case TextureMode.WorldSpace:
                    if (_worldSpaceTextureAxis == WorldSpace2DAxis.XY)
                    {
                        _uvs.Add(new Vector2(worldPosition.x * _textureScale, worldPosition.y * _textureScale));
                    }
                    else if (_worldSpaceTextureAxis == WorldSpace2DAxis.XZ)
                    {
                        _uvs.Add(new Vector2(worldPosition.x * _textureScale, worldPosition.z * _textureScale));
                    }
                    else
                    {
                        _uvs.Add(new Vector2(worldPosition.y * _textureScale, worldPosition.z * _textureScale));
                    }
                    break;
            }
        }

        /// <summary>
        /// The final half-width is the sideways unit vector times _widthMultiplier, the width curve
        /// and the section's random width, optionally scaled by |sin(u * speed) * strength|. The
        /// centre can be shifted sideways by a sine of u and by the section's random offset. The
        /// two resulting vertices are added, plus side first.
        /// </summary>
        private void BuildSectionVertices(Trail trail, TrailSection section, float u, int index, float distanceFromStartNormalized)
        {
            var width = _widthMultiplier * GetWidthAtVertex(distanceFromStartNormalized);
            var widthVector = trail.GetRightVectorAtSection(index, _facing, this._moveDirection);

            var halfWidthVector = widthVector;

            var position = section.position;
            var color = GetColorAtVertex(distanceFromStartNormalized);
            // Gradient alpha is multiplied by the alpha the section had when it was created, so
            // Alpha changes affect only new sections.
            color = new Color(color.r, color.g, color.b, color.a * section.alpha);

            if (_enableSinOffset)
            {
                position += widthVector * Mathf.Sin(u * _sinOffsetSpeed) * _sinOffsetStrength;
            }

            if (_enableSinWidth)
            {
                var s = Mathf.Abs(Mathf.Sin(u * _sinWidthSpeed) * _sinWidthStrength);
                halfWidthVector *= s;
            }

            if (section.offset != 0)
            {
                position += widthVector * section.offset;
            }

            halfWidthVector *= width * section.width;

            if (_proportionalTextureScale && width != 0f)
            {
                // Keeps the texture's aspect on narrow parts: with width 0.5, U is divided by 1,
                // and with width 2 it is divided by 4. A zero width keeps U as it is.
                u /= width * 2f;
            }
            AddVertex(position + halfWidthVector, section.normal, color, distanceFromStartNormalized, u);
            AddVertex(position - halfWidthVector, section.normal, color, distanceFromStartNormalized, u);
        }

        /// <summary>
        /// Once per frame for each trail: trim the trail to _maxTotalLength, then age, move, smooth
        /// and measure its sections. The trim reads totalLengthPerSection from the previous call,
        /// because it is rebuilt only below.
        /// </summary>
        private void UpdateTrail(Trail trail)
        {
            // Walks the cumulative lengths from the oldest end until one covers the excess length,
            // then returns the leading sections to the pool and drops them.
            if (this._maxTotalLength > 0 && trail.totalLength > this._maxTotalLength)
            {
                var removeLength = trail.totalLength - this._maxTotalLength;
                var removeSections = 0;
                for (;;)
                {
                    if (removeLength <= trail.totalLengthPerSection[removeSections])
                    {
                        for (var i = 0; i < removeSections - 1; i++)
                        {
                            TrailsPool.Dispose(trail.sections[i]);
                        }
                        trail.sections.RemoveRange(0, removeSections - 1);
                        break;
                    }
                    else
                    {
                        removeSections++;
                    }
                }
            }

            trail.totalLengthPerSection.Clear();
            trail.totalLengthPerSection.Add(0f);
            trail.totalLength = 0f;

            var lastSectionPosition = Vector3.zero;

            for (var i = 0; i < trail.sections.Count; i++)
            {
                var section = trail.sections[i];
                section.lifeTime -= Time.deltaTime;

                // An expired section is returned to the pool, and i-- keeps the loop on the
                // section that slid into its slot.
                if (section.lifeTime <= 0)
                {
                    if (i == 0)
                    {
                        lastSectionPosition = section.position;
                    }
                    trail.RemoveSection(i--);
                }
                else
                {
                    section.position += this._gravity * Time.deltaTime;

                    if (i == 0)
                    {
                        lastSectionPosition = section.position;
                        continue;
                    }
                    else
                    {
                        // Interior sections still inside their smoothing time move a fraction
                        // _smoothStrength towards the midpoint of their neighbours. For example,
                        // neighbours at 0 and 2 with the section at 1.6 and strength 0.3 give
                        // target 1, so it moves to 1.42.
                        if (_enableSmoothing && section.smoothingLifeTime > 0 && i < trail.sections.Count - 1)
                        {
                            section.smoothingLifeTime -= Time.deltaTime;
                            var previousSection = trail.sections[i - 1];
                            var nextSection = trail.sections[i + 1];
                            var targetPosition = previousSection.position + ((nextSection.position - previousSection.position) * 0.5f);
                            section.position += (targetPosition - section.position) * _smoothStrength;
                        }

                        var length = (lastSectionPosition - section.position).magnitude;
                        trail.totalLength += length;
                        trail.totalLengthPerSection.Add(trail.totalLength);
                        if (i == 0)
                        {
                            section.u = 0f;
                        }
                        else
                        {
                            // U grows with the distance walked times _textureScale: a 0.5 gap at
                            // scale 2 adds 1 to the previous section's u.
                            section.u = trail.sections[i - 1].u + length * _textureScale;
                        }
                        lastSectionPosition = section.position;
                    }
                }
            }

            // For the current trail, the distance from the last position seen in the loop to the
            // emitter section is also added to the length, and the emitter's u is set from the
            // last section's u.
            if (trail == _currentTrail)
            {
                var lastSection = this.GetEmitterSection();
                var length = (lastSectionPosition - lastSection.position).magnitude;
                trail.totalLength += length;
                trail.totalLengthPerSection.Add(trail.totalLength);
                if (trail.sections.Count > 0)
                {
                    lastSection.u = trail.sections[trail.sections.Count - 1].u + length * this._textureScale;
                }
                else
                {
                    lastSection.u = 0;
                }
            }
        }
        /// <summary>
        /// Adds two vertices per section and one quad between each pair of consecutive sections.
        /// trianglesBufferVertex is advanced by 2 per quad, so after n sections it points two
        /// vertices short of the next free one, and the caller adds that 2. lastSectionU is the u
        /// at the newest end, used to flip U when the texture is anchored at the beginning.
        /// </summary>
        private void GenerateTrailVertices(Trail trail, ref int trianglesBufferVertex, out float lastSectionU)
        {
            lastSectionU = 0;
            if (trail.sections.Count > 0)
            {
                var lastSection = trail.sections[trail.sections.Count - 1];
                lastSectionU = lastSection.u;

                if (_emitting && trail == _currentTrail)
                {
                    lastSectionU += Vector3.Distance(lastSection.position, GetEmitterSection().position) * this._textureScale;
                }
            }

            // With zero total length this is infinity, but it is used only when the length is
            // positive.
            var totalLengthInverted = 1f / trail.totalLength;

            for (var i = 0; i < trail.sections.Count; i++)
            {
                var section = trail.sections[i];
                var distanceFromStart = 0f;

                if (trail.totalLength > 0)
                {
                    // Turns cumulative length into 1 at the oldest section and about 0 at the
                    // newest; for example, 3 out of a total of 4 gives 0.25.
                    distanceFromStart = 1f - (trail.totalLengthPerSection[i] * totalLengthInverted);
                }

                var u = section.u;
                if (this._anchorPointAtTheBeginning)
                {
                    // Counts U back from the newest end, so sections with u 0, 1 and 2.5 get 2.5,
                    // 1.5 and 0, and the texture stays fixed to the emitter instead of sliding.
                    u = lastSectionU - u;
                }

                BuildSectionVertices(trail, section, u, i, distanceFromStart);

                if (i < trail.sections.Count - 1)
                {
                    AddQuad(trianglesBufferVertex);
                    trianglesBufferVertex += 2;
                }
            }
        }

        void LateUpdate()
        {
            if (_facing == Facing.Local)
            {
                _transformUp = transform.up;
            }

            var position = transform.position;
            var move = position - _lastPosition;

            // Movement below 0.1 units (squared 0.01) keeps the previous direction and the old
            // _lastPosition.
            if (Vector3.SqrMagnitude(move) > 0.01f)
            {
                _moveDirection = move.normalized;
                _lastPosition = position;
            }

            if (_emitting)
            {
                if (_currentTrail == null)
                {
                    _currentTrail = TrailsPool.GetTrail();
                }

                // The emitter section follows the transform every frame, and AddEmitterAsSection
                // then decides whether to leave a fixed copy behind.
                var emitterArea = this.GetEmitterSection();
                emitterArea.alpha = _alpha;
                emitterArea.position = position;

                AddEmitterAsSection();
            }

            // On the first frame after emission stops, the current trail is handed over to the
            // finished list to fade out.
            if (!_emitting && _lastEmit)
            {
                _trails.Add(_currentTrail);
                _currentTrail = null;
            }

            _vertices.Clear();
            _colors.Clear();
            _uvs.Clear();
            _indices.Clear();
            if (_calculateNormals)
            {
                _normals.Clear();
            }
            float lastSectionU = 0f;
            var trianglesBufferVertex = 0;

            // Iterates backwards so that RemoveAt for an emptied trail does not skip the next
            // trail. The extra += 2 after each trail moves past its last vertex pair, so the next
            // trail's quads do not join onto it: with 3 sections, vertices 0 to 5 are used, quads
            // start at 0 and 2, and the next trail starts at 6.
            for (var i = _trails.Count - 1; i >= 0; i--)
            {
                var trail = _trails[i];
                UpdateTrail(trail);

                if (trail.sections.Count == 0)
                {
                    TrailsPool.Dispose(trail);
                    _trails.RemoveAt(i);
                    continue;
                }

                GenerateTrailVertices(trail, ref trianglesBufferVertex, out lastSectionU);
                trianglesBufferVertex += 2;
            }

            // The current trail is built last, so no step is needed after it.
            var hasCurrentTrail = _currentTrail != null;
            if (hasCurrentTrail)
            {
                this.UpdateTrail(_currentTrail);
                GenerateTrailVertices(_currentTrail, ref trianglesBufferVertex, out lastSectionU);
            }

            if (_trails.Count > 0 || hasCurrentTrail)
            {
                // Clear(true) keeps the vertex layout while the data is replaced. With nothing
                // left to draw, the mesh is simply emptied.
                _mesh.Clear(true);
                _mesh.SetVertices(_vertices);
                if (_calculateNormals)
                {
                    _mesh.SetNormals(_normals);
                }
                _mesh.SetTriangles(_indices, 0, false);
                _mesh.SetColors(_colors);
                _mesh.SetUVs(0, _uvs);
            }
            else
            {
                _mesh.Clear();
            }

            // Remembered so that the next frame can detect the moment emission stops.
            _lastEmit = _emitting;
        }

        /// <summary>
        /// Emission state of the previous LateUpdate, compared with _emitting to detect when
        /// emission turns off.
        /// </summary>
        protected bool _lastEmit = false;
    }
}
