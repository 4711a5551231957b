using UnityEngine;

/// <summary>
/// A simple FPS counter.
/// Attach this to a GameObject and it will display your Frame Per Second.
/// </summary>
public class HudFPSMeter : MonoBehaviour
{
    /// <summary>
    /// Should FPS be displayed?
    /// Toggleing this variable will TOGGLE the display of FPS.
    /// </summary>
    private bool _visible;

    /// <summary>
    /// Always show FPS Meter.
    /// </summary>
    public bool alwaysShow = true;

    public bool debugAlwaysShow = true;

    public bool showInProduction = true;

    /// <summary>
    /// The KeyCode to trigger _visible
    /// </summary>
    public KeyCode toggleKey = KeyCode.Menu;

    /// <summary>
    /// Intermediate variables
    /// </summary>
    private float _deltaTime = 0.0f;

    /// <summary>
    /// Text Color
    /// </summary>
    public Color textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);

    /// <summary>
    /// Intermediate variables
    /// </summary>
    private Rect _rect;

    /// <summary>
    /// Intermediate variables
    /// </summary>
    private GUIStyle _guiStyle;

    void Awake()
    {
        _rect = new Rect();
        _guiStyle = new GUIStyle();
        _guiStyle.alignment = TextAnchor.UpperLeft;
        _guiStyle.normal.textColor = textColor;
        // && binds before ||, so showInProduction alone keeps the object active in any build. An
        // inactive object gets no Update or OnGUI calls.
        if (Debug.isDebugBuild && debugAlwaysShow || showInProduction)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
        // The same precedence applies here: alwaysShow alone makes the counter start visible.
        if (  Debug.isDebugBuild && debugAlwaysShow || alwaysShow ) {
          _visible = true;
        }
    }

    void Update()
    {
        if (_visible)
        {
            // Exponential moving average that moves 10% toward each new frame time. Unscaled time
            // ignores Time.timeScale. It is updated only while visible, so it resumes from the old
            // value.
            _deltaTime += (Time.unscaledDeltaTime - _deltaTime) * 0.10f;

        }

        // Delete toggles the counter as well as toggleKey.
        if (Input.GetKeyDown(toggleKey) || Input.GetKeyDown(KeyCode.Delete))
        {
            _visible = !_visible;
        }
    }

    void OnGUI()
    {
        if (!_visible)
        {
            return;
        }

        int w = Screen.width, h = Screen.height;

        _rect.width = w; 
        // Text height is 2% of screen height; a 1080-pixel screen gives 21.6, so the font size is
        // 21.
        _rect.height = h * 2 * 0.01f;
        _guiStyle.fontSize = (int)_rect.height;

        float msec = _deltaTime * 1000.0f;
        // Until the average has been updated once, _deltaTime is 0 and the fps value is infinite.
        float fps = 1.0f / _deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);

        GUI.Label(_rect, text, _guiStyle);
    }
}
