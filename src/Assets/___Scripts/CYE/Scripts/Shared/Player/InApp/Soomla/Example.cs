/*
 * Opens the Soomla store example window once when the component starts.
 */
using Soomla.Store.Example;
using UnityEngine;

namespace Soomla.Store.Example
{
	public class Example : MonoBehaviour
	{
		private void Start()
		{
			ExampleWindow.OpenWindow();
		}
	}
}
