/*
 * A controller base that gets the shared event aggregator in Awake, subscribes itself in Start
 * only if it implements IHandle, and unsubscribes in OnDestroy. IsDestroyed relies on Unity's
 * overloaded ==, which reports a destroyed object as null.
 */
using UnityEngine;
using Caliburn.Micro;

namespace PeldaRia.UI.Controller
{
    public class ViewController : MonoBehaviourWithLog
    {
        protected IEventAggregator messenger;

        public bool IsDestroyed {
			get {
				if (this == null)
				{
					return true;
				}
				return false;
			}
		}

        public T AddComponent<T>() where T: Component
        {
            return gameObject.AddComponent<T>();
        }

        protected virtual void Awake()
		{
            messenger = IoC.Get<IEventAggregator>();
		}

		protected virtual void Start()
		{
			if (this is IHandle)
			{
				SubscribeEvents();
			}
		}

		protected virtual void OnDestroy()
		{
			UnsubscribeEvents();
		}

		private void SubscribeEvents()
		{
            messenger.SubscribeBeginOnUIThread(this);
		}

		private void UnsubscribeEvents()
		{
			messenger?.Unsubscribe(this);
		}
    }
}
