/*
 * Lets part of an object act for its parent Interactable. Hover and click events are forwarded to
 * parent, while highlighting toggles only this object's own outlineScript.
 */
using UnityEngine;

public class ChildInteractable : Interactable
{
    public Interactable parent;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// A missing parent is logged as an error and the hover is ignored.
    /// </summary>
    public override void OnMouseHover()
    {
        if (parent == null)
        {
            Debug.LogError("(ChildInteractable) Error highlighting object. Parent object is null!");
            return;
        }
        parent.OnMouseHover();
    }

    public override void OnMouseUnHover()
    {
        if (parent == null)
        {
            Debug.LogError("(ChildInteractable) Error highlighting object. Parent object is null!");
            return;
        }
        parent.OnMouseUnHover();
    }

    /*
        Treat the same as parent
     */
    public override void OnLeftClick()
    {
        parent.OnLeftClick();
    }

    public override void OnRightClick()
    {
        parent.OnRightClick();
    }

    /// <summary>
    /// Enables only this object's outline, not the parent's.
    /// </summary>
    protected override void HighlightObject()
    {
        outlineScript.enabled = true;
    }

    protected override void UnHighlightObject()
    {
        outlineScript.enabled = false;
    }
}
