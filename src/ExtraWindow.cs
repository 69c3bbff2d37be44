using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A window opened on top of a panel. Enabled windows are tracked in opening order,
/// and Esc closes only the most recently opened one.
/// </summary>
public class ExtraWindow : MonoBehaviour
{
    /// <summary>
    /// Invoked when the window is closed via Esc, before it disables itself.
    /// </summary>
    public UnityEvent OnClose;

    // --- Esc handling shared by every ExtraWindow -------------------------------------
    // Enabled windows in opening order; Esc closes only the last one.
    private static readonly List<ExtraWindow> Open = new List<ExtraWindow>();
    private static int _closedFrame = -1; // frame any window processed an Esc close

    /// Open windows (or one closed this frame) hold Esc — it must not reach other popups
    /// or the parent panel.
    public static bool HandlesEscape => Open.Count > 0 || _closedFrame == Time.frameCount;

    private void OnEnable()
    {
        // Remove then Add moves a re-enabled window to the end of Open without duplicating it, and
        // it is also drawn above its siblings.
        Open.Remove(this);
        Open.Add(this);
        transform.SetAsLastSibling();
    }

    private void OnDisable()
    {
        Open.Remove(this);
    }

    private void Update()
    {
        // Esc pressed while typing in a text field is left to the field.
        if (!Input.GetKeyDown(KeyCode.Escape) || UIInputFocusUtils.IsTextInputFocused()) return;
        // already closed this frame, or not the last enabled window
        if (_closedFrame == Time.frameCount || Open.Count == 0
            || Open[Open.Count - 1] != this) return;
        // an open modal window holds Esc
        if (SystemManager.instance != null
            && SystemManager.instance.ModalWindow.gameObject.activeInHierarchy) return;

        // Marked before disabling. OnDisable drops this window from Open, so only the frame mark
        // stops other windows and panels that update later this frame from acting on the same Esc.
        _closedFrame = Time.frameCount;
        OnClose?.Invoke();
        gameObject.SetActive(false);
    }
}
