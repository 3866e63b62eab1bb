/*
 * The pointer events a UiButton binds a payload to; numbered from 0, as UiButton indexes its table by them.
 */
namespace Titan.Ui
{
	public enum UiButtonEventType
	{
		OnPointerDown,
		OnPointerUp,
		OnPointerClick,
		OnPointerEnter,
		OnPointerExit
	}
}
