/*
 * Base for a mouse-following tooltip showing content of type T. A subclass supplies SetContent,
 * and callers use the static ShowToolTip and HideToolTip, which act on the single live instance
 * for that T. While the tooltip is active, Update moves it to the mouse each frame, clamped so its
 * bounds stay inside the canvas. A UIInactiveEvent from the game architecture hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using QFramework;

public abstract class CommonToolTip<T> : MonoBehaviour, IController
{
    public Canvas Canvas;
    /// <summary>
    /// Static per closed generic type, so CommonToolTip&lt;string&gt; and
    /// CommonToolTip&lt;ItemConfigSO&gt; each keep their own instance.
    /// </summary>
    public static CommonToolTip<T> Instance;
    
    private RectTransform _RectTransform;
    private RectTransform _CanvasRectTransform;
    
    public abstract void SetContent(T content);
    
    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second tooltip of the same T destroys itself, so the static calls always reach the
            // first one.
            Destroy(gameObject);
        }
    }
    
    public void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    public virtual void Start()
    {
        _RectTransform = GetComponent<RectTransform>();
        _CanvasRectTransform = Canvas.GetComponent<RectTransform>();
        // The tooltip starts hidden, and Update stops running while it is inactive.
        Hide();
        
        this.RegisterEvent<UIInactiveEvent>(e =>
        {
            Instance.Hide();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }
    
    public void Update()
    {
        FollowMouse();
    }
    
    public void SetCanvas(Canvas canvas)
    {
        Canvas = canvas;
    }
    
    public void Show()
    {
        gameObject.SetActive(true);
    }
    
    public void Hide()
    {
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }
    
    public static void ShowToolTip(T content)
    {
        if (Instance == null)
        {
            return;
        }
        
        Instance.SetContent(content);
        Instance.Show();
        
        // Forces the layout to rebuild now so the bounds used for clamping reflect the new
        // content, not the previous one.
        LayoutRebuilder.ForceRebuildLayoutImmediate(Instance.GetComponent<RectTransform>());
        Instance.FollowMouse();
    }
    
    public static void HideToolTip()
    {
        if (Instance == null)
        {
            return;
        }
        
        Instance.Hide();
    }
    
    public void FollowMouse()
    {
        if (Canvas == null)
        {
            return;
        }

        // Fetched lazily because ShowToolTip can call FollowMouse before Start has cached the
        // transforms.
        if (_RectTransform == null)
        {
            _RectTransform = GetComponent<RectTransform>();
        }
        // Input.mousePosition is in screen pixels, so dividing by the canvas scale factor converts
        // it to canvas units.
        var position = Input.mousePosition / Canvas.scaleFactor;
        
        if (_CanvasRectTransform == null)
        {
            _CanvasRectTransform = Canvas.GetComponent<RectTransform>();
        }
        
        var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(_RectTransform);
        _RectTransform.anchoredPosition = ClampToCanvas(position, bounds, _CanvasRectTransform.rect.size);
    }
    
    public static Vector2 ClampToCanvas(Vector2 position, Bounds bounds, Vector2 size)
    {
        // Bounds are relative to the tooltip's own transform, so negating the minimum gives the
        // smallest position that keeps the left or bottom edge at zero.
        var xMin = -bounds.min.x;
        var yMin = -bounds.min.y;
        
        // For example, with bounds x from 0 to 200 on a 1920-wide canvas, a mouse x of 1800 clamps
        // to 1720. Mathf.Max makes the lower limit win when the tooltip is wider than the canvas.
        return new Vector2(
            Mathf.Clamp(position.x, xMin, Mathf.Max(xMin, size.x - bounds.max.x)),
            Mathf.Clamp(position.y, yMin, Mathf.Max(yMin, size.y - bounds.max.y))
        );
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
