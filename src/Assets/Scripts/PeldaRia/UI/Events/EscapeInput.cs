/*
 * Calls the IEscapeHandler on this GameObject when the Cancel button is pressed. It does nothing
 * if the selected UI element is a UIInputField that is focused or was focused. It also does
 * nothing if any other active IEscapeHandler on this object or its children reports BlockEscape.
 * The handler is looked up once, in Awake.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using PeldaRia.UI;

namespace PeldaRia.UI.Events
{
	public class EscapeInput : UIBehaviour
	{
		private IEscapeHandler handler;

		protected override void Awake ()
		{
			base.Awake ();
			handler = GetComponent<IEscapeHandler>();
		}

		private void Update()
		{
			if (handler != null && Input.GetButtonDown("Cancel")) {
				GameObject currentSelectedGameObject = GetCurrentSelectedGameObject();
				if (currentSelectedGameObject != null) {
					UIInputField inputField = currentSelectedGameObject.GetComponent<UIInputField>();
					if (inputField != null) {
						if (inputField.IsFocused || inputField.WasFocused) {
							return;						
						}
					}
				}

				// The object's own handler is removed, so only other handlers can block. Inactive
				// children are skipped because the argument is false.
				var anotherHandlers = new HashSet<IEscapeHandler>(transform.GetComponentsInChildren<IEscapeHandler>(false));
				anotherHandlers.Remove(handler);
				if (!anotherHandlers.Any(h => h.BlockEscape)) {
					handler.OnEscape();
				}
			}
		}

		private GameObject GetCurrentSelectedGameObject()
		{
			if (EventSystem.current == null) {
				return null;
			}
			return EventSystem.current.currentSelectedGameObject;
		}
	}
}
