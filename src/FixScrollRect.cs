/*
 * A ScrollRect that sets its vertical scrollbar's size to zero after every LateUpdate and every
 * layout rebuild, so content resized by a ContentSizeFitter does not resize the handle.
 */
using UnityEngine;
using UnityEngine.UI;

public class FixScrollRect : ScrollRect
{
    protected override void LateUpdate()
    {
        base.LateUpdate(); // 调用父类
        if (verticalScrollbar)
        {
            verticalScrollbar.size = 0;
        }
    }

    //适配ContentSizeFitter
    public override void Rebuild(CanvasUpdate executing)
    {
        base.Rebuild(executing);
        if (verticalScrollbar)
        {
            verticalScrollbar.size = 0;
        }
    }
}
