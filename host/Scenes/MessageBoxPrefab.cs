// The generic message box prefab (CYEGenericMessageBox) with or without a header: a main panel, the texts and the custom / yes / no buttons.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class MessageBoxPrefab
	{
		// Call inside EngineLoop.BuildPrefab.
		public static GameObject Build(bool withHeader)
		{
			GameObject go = UiKit.Node(null, withHeader ? "GenericMessageBox" : "GenericMessageBoxNoHeader");
			CYEGenericMessageBox box = go.AddComponent<CYEGenericMessageBox>();
			box.MainPanel = UiKit.Panel(go.transform, "MainPanel");
			Transform panel = box.MainPanel.transform;
			if (withHeader)
				box.HeaderText = UiKit.Text(panel, "HeaderText", string.Empty);
			box.ContentText = UiKit.Text(panel, "ContentText", string.Empty);
			box.CustomButton = UiKit.Button(panel, "CustomButton", string.Empty, box, "OnCustomClick");
			box.YesButton = UiKit.Term(UiKit.Button(panel, "YesButton", "YES", box, "OnYesClick"), "GUI/yes");
			box.NoButton = UiKit.Term(UiKit.Button(panel, "NoButton", "NO", box, "OnNoClick"), "GUI/no");
			return go;
		}
	}
}
