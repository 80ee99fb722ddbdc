/*
 * Keeps one entry of Panels shown at a time, switched by GameObject name; an unknown name changes
 * nothing.
 */
using UnityEngine;

public class CYEUISwapper : MonoBehaviour
{
	public GameObject[] Panels;
	GameObject ActivePanel;
	
	public void SetActivePanel(string name)
	{
		foreach (var item in Panels)
		{
			if (item.name == name)
			{
				if (ActivePanel)
					ActivePanel.SetActive(false);
				ActivePanel = item;
				ActivePanel.SetActive(true);
				break;
			}
		}
	}
}
