/*
 * Fills a width-by-height area with copies of one sprite or prefab laid on a grid, and scrolls
 * them by moving one parent transform, so an offset change never touches the tiles themselves.
 * Active tiles live under a "Container" child. Spare tiles sit inactive under a "Pool" child, and
 * a stack hands them out for reuse instead of creating new objects. Property setters only store
 * values and raise the _dirtyTile or _dirtyOffset flags; LateUpdate then rebuilds the grid, sets
 * the container to the offset and wraps it back by whole tile sizes. The material, color, layer
 * and order setters also push their values onto pooled tiles, so reused tiles match.
 */
using UnityEngine;
using System.Collections;

namespace Framework.Graphics {
    [ExecuteInEditMode]
    public class TileScroller : MonoBehaviour {
        [SerializeField]
        Object _tileObject;

        [SerializeField]
        Color _spriteTileColor = Color.white;
		
        [SerializeField]
        Material _spriteTileMaterial = null;
		
        [SerializeField]
        float _width = 100.0f;
		
        [SerializeField]
        float _height = 100.0f;
		
        [SerializeField]
        float _tileScale = 1.0f;
		
        [SerializeField]
        float _offsetX = 0.0f;
		
        [SerializeField]
        float _offsetY = 0.0f;
		
        [SerializeField]
        bool _tileX = true;
		
        [SerializeField]
        bool _tileY = true;
		
        [SerializeField]
        string _layer = "Default";
		
        [SerializeField]
        int _orderInLayer = 0;
		
        /// <summary>
        /// Set from TileScrollerUtils.GetObjectBounds: size is the tile's extent at scale 1, and
        /// center is the vector from the tile's lower-left corner to its origin, not a true center.
        /// </summary>
        [SerializeField]
        Bounds _tileBounds = new Bounds();
		
        /// <summary>
        /// Tile size after _tileScale, recomputed by both DrawTiles and RefreshTiles.
        /// </summary>
        float _tileWidth;
        float _tileHeight;
		
        /// <summary>
        /// _dirtyTile asks LateUpdate for a full rebuild; _dirtyOffset only asks it to reposition
        /// and wrap the container.
        /// </summary>
        bool _dirtyTile;
        bool _dirtyOffset;
		
        Transform _container;
		
        Transform _poolContainer;
        /// <summary>
        /// Inactive tiles waiting for reuse, kept in step with the children of _poolContainer;
        /// Awake refills it from that child.
        /// </summary>
        System.Collections.Generic.Stack<GameObject> _pool;

        public Object TileObject {
            get {
                return _tileObject;
            }
            set {
                // Captured before assignment so a change of sprite or prefab can be detected;
                // pooled tiles still show the old one and could not be reused.
                Object before = _tileObject;
                _tileObject = value;
                // A null tile object leaves nothing to draw, so every active and pooled tile is
                // destroyed at once.
                if (_tileObject == null) {
                    DestroyTilesImmediate();
                    ClearPool();
                    return;
                }
                // Bounds are recomputed even when the same object is assigned again, so a re-set
                // picks up changes to its renderers.
                _tileBounds = TileScrollerUtils.GetObjectBounds(_tileObject);
                if (before != _tileObject) {
                    DestroyTilesImmediate();
                    ClearPool();
                }
                _dirtyTile = true;
                _dirtyOffset = true;
            }
        }

        public Material SpriteTileMaterial {
            get {
                return _spriteTileMaterial;
            }
            set {
                if (_spriteTileMaterial == value) {
                    return;
                }
                _spriteTileMaterial = value;
                // Applies to the direct children of both containers, so pooled tiles already match
                // when they are reused.
                foreach (Transform t in _container) {
                    t.GetComponent<SpriteRenderer>().sharedMaterial = value;
                }
                if (_poolContainer) {
                    foreach (Transform t in _poolContainer) {
                        t.GetComponent<SpriteRenderer>().sharedMaterial = value;
                    }
                }
                _dirtyTile = true;
                _dirtyOffset = true;
            }
        }

        public Color SpriteTileColor {
            get {
                return _spriteTileColor;
            }
            set {
                _spriteTileColor = value;
                // Prefab tiles in the container keep their own colors, but pooled tiles are
                // recolored whenever they have a SpriteRenderer.
                if (_tileObject is Sprite) {
                    for (int i = _container.childCount - 1; 0 <= i; i--) {
                        SpriteRenderer sp = _container.GetChild(i).GetComponent<SpriteRenderer>();
                        if (sp != null) {
                            sp.color = _spriteTileColor;
                        }
                    }
                }

                // pool
                foreach (GameObject go in _pool) {
                    SpriteRenderer sp = go.GetComponent<SpriteRenderer>();
                    if (sp != null) {
                        sp.color = _spriteTileColor;
                    }
                }
            }
        }

        public float Width {
            get {
                return _width;
            }
            set {
                if (_width != value) {
                    _width = value;
                    _dirtyTile = true;
                    _dirtyOffset = true;
                }
            }
        }

        public float Height {
            get {
                return _height;
            }
            set {
                if (_height != value) {
                    _height = value;
                    _dirtyTile = true;
                    _dirtyOffset = true;
                }
            }
        }

        public float TileScale {
            get {
                return _tileScale;
            }
            set {
                // The comparison runs before the clamp, so setting 0.05 while the scale is 0.1
                // stores 0.1 and still marks the grid dirty.
                if (_tileScale != value) {
                    _tileScale = value;
                    // The floor keeps the scaled tile size above zero for non-empty bounds, since
                    // DrawTiles divides the area by it.
                    if (_tileScale < 0.1f) {
                        _tileScale = 0.1f;
                    }
                    _dirtyTile = true;
                    _dirtyOffset = true;
                }
            }
        }

        public float OffsetY {
            get {
                return _offsetY;
            }
            set {
                if (_offsetY != value) {
                    _offsetY = value;
                    // Offsets only move the container, so no rebuild is flagged.
                    _dirtyOffset = true;
                }
            }
        }

        public float OffsetX {
            get {
                return _offsetX;
            }
            set {
                if (_offsetX != value) {
                    _offsetX = value;
                    _dirtyOffset = true;
                }
            }
        }

        public bool TileX {
            get {
                return _tileX;
            }
            set {
                if (_tileX != value) {
                    _tileX = value;
                    // Only a rebuild is flagged here; LateUpdate raises the offset flag itself
                    // after rebuilding.
                    _dirtyTile = true;
                }
            }
        }

        public bool TileY {
            get {
                return _tileY;
            }
            set {
                if (_tileY != value) {
                    _tileY = value;
                    _dirtyTile = true;
                }
            }
        }

        public string SortingLayerName {
            get {
                return _layer;
            }
            set {
                if (_layer == value) {
                    return;
                }
                _layer = value;
                foreach (Transform t in _container) {
                    t.GetComponent<SpriteRenderer>().sortingLayerName = _layer;
                }
                if (_poolContainer) {
                    foreach (Transform t in _poolContainer) {
                        t.GetComponent<SpriteRenderer>().sortingLayerName = _layer;
                    }
                }
            }
        }

        public int OrderInLayer {
            get {
                return _orderInLayer;
            }
            set {
                // There is no equality check, so every assignment re-applies the order to all
                // renderers, including those nested inside prefab tiles.
                _orderInLayer = value;
                foreach (Transform t in _container) {
                    Renderer[] rendarers = t.GetComponentsInChildren<Renderer>();
                    foreach (Renderer r in rendarers) {
                        r.sortingOrder = _orderInLayer;
                    }
                }
                if (_poolContainer) {
                    foreach (Transform t in _poolContainer) {
                        // Pooled tiles are inactive, so inactive renderers are included.
                        Renderer[] rendarers = t.GetComponentsInChildren<Renderer>(true);
                        foreach (Renderer r in rendarers) {
                            r.sortingOrder = _orderInLayer;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The pool must exist before DisposeTiles, which pushes any tiles saved with the scene
        /// back into it; tiles saved under the pool child are taken back first.
        /// </summary>
        void Awake() {
            _pool = new System.Collections.Generic.Stack<GameObject>();
            foreach (Transform t in GetPoolContainer()) {
                _pool.Push(t.gameObject);
            }
            CheckContainer();
            // Tiles left in the container by a saved scene go to the pool, and DrawTiles reuses
            // them rather than duplicating them.
            DisposeTiles();
            DrawTiles();
        }

        void CheckContainer() {
            // Looked up on every call, so a container that was removed in the editor is recreated.
            _container = this.transform.Find("Container");
            if (_container == null) {
                _container = new GameObject("Container").transform;
                _container.SetParent(this.transform);
                _container.localPosition = Vector3.zero;
            }
        }

        Transform GetPoolContainer() {
            if (_poolContainer == null) {
                _poolContainer = transform.Find("Pool");
                if (_poolContainer == null) {
                    _poolContainer = new GameObject("Pool").transform;
                    _poolContainer.SetParent(transform);
                    _poolContainer.localPosition = Vector3.zero;
                }
            }
            return _poolContainer;
        }

        GameObject MakeTile() {
            GameObject tile;
            // Sprite tiles are built from scratch with the current color, material, sorting layer
            // and order; any other object is cloned as a GameObject and keeps its own settings.
            if (_tileObject is Sprite) {
                tile = new GameObject("Tile");
                var sp = tile.AddComponent<SpriteRenderer>();
                sp.sprite = _tileObject as Sprite;
                sp.color = _spriteTileColor;
                if (_spriteTileMaterial != null) {
                    sp.sharedMaterial = _spriteTileMaterial;
                }
                sp.sortingLayerName = _layer;
                sp.sortingOrder = _orderInLayer;
                sp.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                sp.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            }
            else {
                tile = Instantiate(_tileObject as GameObject);
                tile.name = "Tile";
            }
            return tile;
        }

        GameObject GetTile(float x, float y) {
            GameObject tile;
            if (_pool.Count == 0) {
                tile = MakeTile();
            }
            else {
                tile = _pool.Pop();
            }
            tile.SetActive(true);
            // Scale and parent are reset on each call, so a tile taken from the pool adopts the
            // current _tileScale.
            tile.transform.localScale = new Vector3(_tileScale, _tileScale, 1.0f);
            tile.transform.SetParent(_container);
            tile.transform.localPosition = new Vector3(x, y, 0.0f);
            return tile;
        }

        void DisposeTile(GameObject tile) {
            tile.SetActive(false);
            tile.transform.SetParent(GetPoolContainer());
            _pool.Push(tile);
        }

        public void ClearPool() {
            if (_pool != null) {
                while (0 < _pool.Count) {
                    DestroyImmediate(_pool.Pop());
                }
            }
        }

        public void DisposeTiles() {
            if (_container != null) {
                // Always takes child 0: DisposeTile reparents that child out of the container, so
                // the loop ends once the container is empty.
                while (0 < _container.childCount) {
                    GameObject tile = _container.GetChild(0).gameObject;
                    DisposeTile(tile);
                }
            }
        }

        void DestroyTilesImmediate() {
            if (_container != null) {
                while (0 < _container.childCount) {
                    GameObject tile = _container.GetChild(0).gameObject;
                    // DestroyImmediate removes the child at once, which the loop needs for the
                    // child count to fall; Destroy is deferred until later in the frame.
                    DestroyImmediate(tile);
                }
            }
        }

        void DrawTiles() {
            _tileWidth = _tileBounds.size.x * _tileScale;
            _tileHeight = _tileBounds.size.y * _tileScale;
            // One extra tile per axis leaves spares at the edges while the container is shifted.
            // Example: width 100 and tile width 30 give Ceil(3.33) + 1 = 5, and the inclusive loop
            // below then places 6 columns.
            int length_x = (int)Mathf.Ceil(_width / _tileWidth) + 1;
            int length_y = (int)Mathf.Ceil(_height / _tileHeight) + 1;
            // Integer halving picks the column that sits at the origin: for length 5 the center is
            // 2, so columns run from -2 to +3 tile widths.
            float center_x = length_x >> 1;
            float center_y = length_y >> 1;
            // A disabled axis gets length 0 and center 0, so the inclusive loop places a single
            // row or column at the origin.
            if (_tileX == false) {
                length_x = 0;
                center_x = 0;
            }
            if (_tileY == false) {
                length_y = 0;
                center_y = 0;
            }

            // Puts each tile's visual center on its grid point whatever its origin: the tile's
            // left edge is tile_x minus center.x times scale, so its middle lands exactly on the
            // grid value.
            float offset_x = _tileBounds.center.x * _tileScale - _tileWidth * 0.5f;
            float offset_y = _tileBounds.center.y * _tileScale - _tileHeight * 0.5f;

            for (int i = 0; i <= length_x; i++) {
                for (int j = 0; j <= length_y; j++) {
                    float tile_x = _tileWidth * (i - center_x) + offset_x;
                    float tile_y = _tileHeight * (j - center_y) + offset_y;

                    GetTile(tile_x, tile_y);
                }
            }
        }

        /// <summary>
        /// Wraps the container back by whole tiles once it drifts past about one tile from the
        /// origin; the grid repeats every tile, so the view is unchanged. Example: tile width 2 and
        /// center.x 1 give a threshold of 1, and pos.x 1.5 becomes 1.5 - Round(0.75) * 2 = -0.5.
        /// </summary>
        void RefreshTiles() {
            _tileWidth = _tileBounds.size.x * _tileScale;
            _tileHeight = _tileBounds.size.y * _tileScale;
            // Unlike DrawTiles, this offset is only the scaled corner-to-origin distance, and it
            // lowers the wrap threshold below one tile width.
            float offset_x = _tileBounds.center.x * _tileScale;
            float offset_y = _tileBounds.center.y * _tileScale;
            Vector3 pos = _container.localPosition;
            if (Mathf.Abs(pos.x) > _tileWidth - offset_x) {
                pos.x -= Mathf.Round(pos.x / _tileWidth) * _tileWidth;
            }
            if (Mathf.Abs(pos.y) > _tileHeight - offset_y) {
                pos.y -= Mathf.Round(pos.y / _tileHeight) * _tileHeight;
            }
            _container.localPosition = pos;
        }

        /// <summary>
        /// Runs a full rebuild at once instead of waiting for LateUpdate. It wraps the container's
        /// current position without first resetting it to the offset.
        /// </summary>
        public void BuildTiles() {
            CheckContainer();
            DisposeTiles();
            DrawTiles();
            RefreshTiles();
        }

        void LateUpdate() {
            // The rebuild comes first and forces the offset pass, so a rebuilt grid is always
            // followed by setting and wrapping the container in the same frame.
            if (_dirtyTile) {
                DisposeTiles();
                DrawTiles();
                _dirtyTile = false;
                _dirtyOffset = true;
            }

            if (_dirtyOffset) {
                Vector3 pos = _container.localPosition;
                // Offsets are multiplied by _tileScale, so OffsetX 3 at scale 2 puts the container
                // at x 6 before RefreshTiles wraps it; z is kept.
                pos.x = _offsetX * _tileScale;
                pos.y = _offsetY * _tileScale;
                _container.localPosition = pos;
                RefreshTiles();
                _dirtyOffset = false;
            }
        }
    }
}
