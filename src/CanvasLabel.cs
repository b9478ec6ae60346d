/// <summary>
/// The canvases SceneManager keeps, back to front: SceneManager spaces each canvas's plane distance
/// and sorting order by this value, so a later label draws in front of an earlier one.
/// Navigation is not created with the others; tutorials add and remove it.
/// </summary>
public enum CanvasLabel
{
	BackGround,
	PackageMain,
	PackageFront,
	HeaderFooter,
	ForeFront,
	SystemPopup,
	Navigation,
	NaviPopup,
	Overlay,
}
