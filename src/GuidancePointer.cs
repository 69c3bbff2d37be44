/*
 * Places a guidance card near a source element and highlights a target element, with both measured
 * in this object's local rect space. Focus sets the source/target pair and restarts the animation
 * clock. Every frame, LateUpdate checks visibility, sizes the pulsing highlight and positions the
 * card. For up to 3.2 seconds, or until a mouse button is held, it also moves a hand and a ghost
 * of the source sprite along a quadratic Bézier from source to target, with dashes marking the
 * path.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>引导卡片、目标高亮与拖动示意动画</summary>
public class GuidancePointer : MonoBehaviour
{
    public RectTransform Card;
    public RectTransform Highlight;
    public RectTransform Hand;
    public RectTransform Ghost;

    /// <summary>源区域到目标区域的虚线路，顺序表示运动方向。</summary>
    public RectTransform[] Dashes;

    public CanvasGroup HighlightOpacity;

    /// <summary>运行预览动画。关闭后仅保留目标高亮区域。</summary>
    public bool Animate = true;

    /// <summary>
    /// Shared buffers for GetWorldCorners and GetComponentsInParent, reused by every visibility and
    /// bounds check.
    /// </summary>
    private readonly Vector3[] _corners = new Vector3[4];
    private readonly List<CanvasGroup> _groups = new List<CanvasGroup>();
    private readonly List<RectMask2D> _masks = new List<RectMask2D>();

    private RectTransform _source;
    private RectTransform _target;
    private float _started;
    /// <summary>
    /// Set once a mouse button is held; it keeps the demo stopped until Focus receives a different
    /// pair.
    /// </summary>
    private bool _interacted;

    public void Focus(RectTransform source, RectTransform target)
    {
        // Passing the same pair again leaves the clock and interaction flag untouched, so calling
        // Focus every frame does not restart the demo.
        if (_source == source && _target == target)
        {
            return;
        }

        _source = source;
        _target = target;
        _started = Time.unscaledTime;
        _interacted = false;
        Image image = source != null ? source.GetComponent<Image>() : null;
        // The ghost borrows the source's sprite; with no source Image it gets null, and LateUpdate
        // then keeps the ghost hidden.
        Ghost.GetComponent<Image>().sprite = image != null ? image.sprite : null;
    }

    /// <summary>
    /// 目标启用、逐级可见且位于窗口与遮罩范围内时才可见。
    /// </summary>
    public bool Visible(RectTransform target)
    {
        if (target == null || !target.gameObject.activeInHierarchy)
        {
            return false;
        }

        target.GetComponentsInParent(false, _groups);
        foreach (CanvasGroup group in _groups)
        {
            // Any ancestor CanvasGroup faded to near-zero alpha hides the target, even though it
            // is active.
            if (group.alpha <= 0.001f)
            {
                return false;
            }
        }

        Rect r = Bounds(target);
        Rect container = ((RectTransform)transform).rect;
        // Rejected only when entirely outside this container; partial overlap still counts as
        // visible.
        if (!container.Overlaps(r))
        {
            return false;
        }

        target.GetComponentsInParent(false, _masks);
        foreach (RectMask2D mask in _masks)
        {
            // Masks are tested against the target's center only, so a target half clipped by a
            // mask still counts as visible.
            if (mask.isActiveAndEnabled && !Bounds(mask.rectTransform).Contains(r.center))
            {
                return false;
            }
        }

        return true;
    }

    private Rect Bounds(RectTransform t)
    {
        t.GetWorldCorners(_corners);
        Canvas canvas = t.GetComponentInParent<Canvas>();
        // Overlay canvases use a null camera for WorldToScreenPoint, other render modes use the
        // canvas camera, and Camera.main serves when no Canvas is found.
        Camera camera = canvas == null ? Camera.main : canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        // Corners 0 and 2 are bottom-left and top-right, giving the min and max of the rect in
        // this object's local space.
        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform,
            RectTransformUtility.WorldToScreenPoint(camera, _corners[0]), null, out Vector2 min);
        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform,
            RectTransformUtility.WorldToScreenPoint(camera, _corners[2]), null, out Vector2 max);
        return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    private void LateUpdate()
    {
        bool visible = Card.gameObject.activeSelf && Visible(_target);
        Highlight.gameObject.SetActive(visible);
        bool hasSource = visible && Visible(_source);
        // The demo runs only while both ends are visible, animation is on, no click has happened
        // and less than 3.2 s have passed since Focus.
        bool animating = hasSource && Animate && !_interacted && Time.unscaledTime - _started < 3.2f;
        if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
        {
            _interacted = true;
            animating = false;
        }

        Hand.gameObject.SetActive(animating);
        Ghost.gameObject.SetActive(animating && Ghost.GetComponent<Image>().sprite != null);
        foreach (RectTransform dash in Dashes)
        {
            // Dashes are hidden when source and target are the same element, since there is no
            // path between them.
            dash.gameObject.SetActive(animating && _source != _target);
        }

        if (!visible)
        {
            return;
        }

        Rect from = Bounds(_target);
        Highlight.anchoredPosition = from.center;
        // Adds 10 units of padding around the target, 5 on each side.
        Highlight.sizeDelta = from.size + Vector2.one * 10;
        // When animating, the alpha pulses between 0.4 and 0.9 at 3 rad/s, a period of about 2.1
        // s; otherwise it stays at 0.85.
        HighlightOpacity.alpha = Animate ? 0.65f + 0.25f * Mathf.Sin(Time.unscaledTime * 3f) : 0.85f;
        Rect source = hasSource ? Bounds(_source) : from;
        Rect container = ((RectTransform)transform).rect;
        Vector2 card = Card.rect.size;
        // 卡片定位在来源区域上下方或面板外侧，并始终留在父窗口内。
        Vector2 pos = new Vector2(source.center.x, source.yMax + card.y * 0.5f + 22);
        // If a card placed above the source would come within 20 units of the container's top, it
        // flips below the source.
        if (pos.y + card.y * 0.5f > container.yMax - 20)
        {
            pos.y = source.yMin - card.y * 0.5f - 22;
        }

        UIFunctionPanel panel = (_source != null ? _source : _target).GetComponentInParent<UIFunctionPanel>();
        if (panel != null && panel.transform is RectTransform panelRect)
        {
            Rect panelBounds = Bounds(panelRect);
            // A panel whose right edge lies more than a quarter card width left of the local
            // origin gets the card on its right side, level with the source; the next line mirrors
            // this for a panel on the right.
            if (panelBounds.xMax < -card.x * 0.25f) pos = new Vector2(panelBounds.xMax + card.x * 0.5f + 22, source.center.y);
            else if (panelBounds.xMin > card.x * 0.25f) pos = new Vector2(panelBounds.xMin - card.x * 0.5f - 22, source.center.y);
        }

        // The final clamp keeps a 20-unit margin inside the container and overrides earlier
        // choices; for example, xMin −960 with a card width of 300 gives a minimum x of −790.
        pos.x = Mathf.Clamp(pos.x, container.xMin + card.x * 0.5f + 20, container.xMax - card.x * 0.5f - 20);
        pos.y = Mathf.Clamp(pos.y, container.yMin + card.y * 0.5f + 20, container.yMax - card.y * 0.5f - 20);
        Card.anchoredPosition = pos;
        if (!animating)
        {
            return;
        }

        Vector2 a = source.center;
        Vector2 b = from.center;
        // The control point lifts the arc above the midpoint by 15% of the distance, capped at
        // 120; for example, ends 400 apart give a 60-unit lift.
        Vector2 control = (a + b) * 0.5f + Vector2.up * Mathf.Min(120, Vector2.Distance(a, b) * 0.15f);
        // Each 1.6 s cycle travels for 1.2 s and then rests at the target for 0.4 s; for example,
        // 2.0 s after Focus gives 0.4 / 1.2 ≈ 0.33.
        float t = Mathf.Clamp01((Time.unscaledTime - _started) % 1.6f / 1.2f);
        Vector2 point = Curve(a, control, b, t);
        Ghost.anchoredPosition = point;
        Hand.anchoredPosition = point;
        for (int i = 0; i < Dashes.Length; i++)
        {
            // Dashes sit at the centers of equal parameter segments, e.g. four dashes at t =
            // 0.125, 0.375, 0.625 and 0.875, each rotated to the direction sampled 0.01 further
            // along the curve.
            float dashT = (i + 0.5f) / Dashes.Length;
            Vector2 point2 = Curve(a, control, b, dashT);
            Vector2 next = Curve(a, control, b, Mathf.Min(1, dashT + 0.01f));
            Dashes[i].anchoredPosition = point2;
            Dashes[i].localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(next.y - point2.y, next.x - point2.x) * Mathf.Rad2Deg);
        }
    }

    /// <summary>
    /// Quadratic Bézier that returns a at t = 0 and b at t = 1, pulled toward c in between.
    /// </summary>
    private static Vector2 Curve(Vector2 a, Vector2 c, Vector2 b, float t) =>
        (1 - t) * (1 - t) * a + 2 * (1 - t) * t * c + t * t * b;
}
