/* Stand-in for UnityEngine.EventSystems: UIBehaviour, the EventSystem (current, IsPointerOverGameObject) and the
   pointer event data that the host passes to the pointer handlers of Selectable/Button. */
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		/* Set by the host while a pointer is down on a UI object (cleared on release); counts as "over UI". */
		public static GameObject pointerTarget { get; set; }

		protected override void OnEnable() { current = this; }
		protected override void OnDisable() { if (current == this) current = null; }

		public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

		/* True when the host registered a hit, or the touch with this finger id (the mouse for -1 without touches)
		   lies in the rect of an active, interactable Selectable, the root canvas' units being screen pixels. */
		public bool IsPointerOverGameObject(int pointerId)
		{
			if (pointerTarget != null && pointerTarget.activeInHierarchy)
				return true;
			Vector2? pos = null;
			for (int i = 0; i < Input.touchCount; i++)
				if (Input.GetTouch(i).fingerId == pointerId)
					pos = Input.GetTouch(i).position;
			if (pos == null && pointerId < 0)
				pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			if (pos == null)
				return false;
			foreach (Selectable s in Selectable.all)
				if (s.IsActive() && s.IsInteractable() && s.transform is RectTransform r && RectTransformUtility.RectangleContainsScreenPoint(r, pos.Value, null))
					return true;
			return false;
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public int pointerId;
		public Vector2 position;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}
}
