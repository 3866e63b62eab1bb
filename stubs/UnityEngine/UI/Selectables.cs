/* Stand-in for UnityEngine.UI's Selectable and Button: interactable, the target image, the pointer handlers that the
   host's taps call, and onClick, invoked on a click while the button is active and interactable. */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		internal static readonly List<Selectable> all = new List<Selectable>();

		public bool interactable = true;
		public Graphic targetGraphic;

		public Image image
		{
			get { return targetGraphic != null ? targetGraphic as Image : GetComponent<Image>(); }
			set { targetGraphic = value; }
		}

		public virtual bool IsInteractable() { return interactable; }

		protected override void OnEnable() { all.Add(this); }
		protected override void OnDisable() { all.Remove(this); }

		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
				onClick.Invoke();
		}
	}
}
