/// <summary>
/// What HideMyself hides: the object itself (and so its children), or only its direct children.
/// </summary>
public enum eHideMySelfState
{
	MeAndChildren,
	ChildrenOnly,
}
