// Stand-in for UnityEngine.EventSystems.ExecuteEvents and the event handler interfaces: sends an event to the enabled handlers on one object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface ISubmitHandler : IEventSystemHandler
	{
		void OnSubmit(BaseEventData eventData);
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		private static readonly EventFunction<IPointerClickHandler> s_PointerClickHandler =
			(handler, eventData) => handler.OnPointerClick(eventData as PointerEventData);

		public static EventFunction<IPointerClickHandler> pointerClickHandler
		{
			get { return s_PointerClickHandler; }
		}

		private static readonly EventFunction<ISubmitHandler> s_SubmitHandler = (handler, eventData) => handler.OnSubmit(eventData);

		public static EventFunction<ISubmitHandler> submitHandler
		{
			get { return s_SubmitHandler; }
		}

		// Calls the functor on each active and enabled component of the target that implements T; true when one was called.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy)
				return false;
			List<T> handlers = new List<T>();
			foreach (Component component in target.GetComponents<Component>())
			{
				if (!(component is T))
					continue;
				Behaviour behaviour = component as Behaviour;
				if (behaviour != null && !behaviour.isActiveAndEnabled)
					continue;
				handlers.Add((T)(object)component);
			}
			foreach (T handler in handlers)
				functor(handler, eventData);
			return handlers.Count > 0;
		}
	}
}
