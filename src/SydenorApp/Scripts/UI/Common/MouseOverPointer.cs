/*
 * Swaps the mouse cursor while the pointer is over the attached UI element, and restores the
 * default cursor on exit or when the component is disabled. Each Type value is an index into a
 * static table of cursor definitions. Their textures are loaded from Resources on first use and
 * then cached.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    public class MouseOverPointer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Type
        {
            Default,
            Hand,
            Sanduhr
        }

        public Type Pointer { get; set; } = Type.Hand;

        /// <summary>
        /// Entries are indexed by (int)Type, so their order must follow the enum (Default, Hand,
        /// Sanduhr). A new enum value needs a matching entry here, or SetPointer indexes past the
        /// end.
        /// </summary>
        private static readonly ReadOnlyCollection<PointerDefinition> PointerResourceList = new List<PointerDefinition>
        {
            new PointerDefinition(),
            new PointerDefinition("Images/pointers/PointerButtonHover", new Vector2(7f, 0f)),
            new PointerDefinition("Images/pointers/PointerWaiting")
        }.AsReadOnly();

        public void Show()
        {
            SetPointer(Pointer);
        }

        public void Hide()
        {
            SetPointer(Type.Default);
        }

        void SetPointer(Type type)
        {
            PointerResourceList[(int)type].Set();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            var selectable = GetComponent<Selectable>();

            // Elements without a Selectable always change the cursor. A Selectable that is
            // disabled or not interactable leaves the cursor as it is.
            if (selectable == null || (selectable.enabled && selectable.interactable))
            {
                Show();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Hide();
        }

        void OnDisable()
        {
            Hide();
        }

        private class PointerDefinition
        {
            Texture2D texture;

            public string ResourcePath { get; }
            public Vector2 HotSpot { get; }
            public CursorMode CursorMode { get; }
            public Texture2D Texture
            {
                get
                {
                    // Unity's bool test on the texture also treats a destroyed texture as missing,
                    // so it gets loaded again. The entry built without a path keeps a null
                    // texture.
                    if (!texture && ResourcePath != "")
                    {
                        texture = Resources.Load<Texture2D>(ResourcePath);
                    }

                    return texture;
                }
            }

            public PointerDefinition(string resourcePath = "", Vector2? hotSpot = null, CursorMode cursorMode = CursorMode.Auto)
            {
                ResourcePath = resourcePath;
                HotSpot = hotSpot ?? Vector2.zero;
                CursorMode = cursorMode;
            }

            public void Set() => Cursor.SetCursor(Texture, HotSpot, CursorMode);
        }
    }
}
