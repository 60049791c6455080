/*
 * Loads the "Imprint" GUI package into the master controller's imprint components, passing an
 * empty settings dictionary. Once the UI has loaded, it moves those components off screen. Every
 * other screen hook does nothing, and dragging is not supported.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI.Controllers
{
    public class ImprintController : IScreenController
	{
		public void EnteringScreen(MasterController baseController)
		{
		
		}

		public void ExitingScreen(MasterController baseController)
		{
		
		}

		public void OnLoad(MasterController baseController)
		{
			var guiPackage = baseController.LoadGuiPackage("Imprint");
			var settings = new Dictionary<string, bool>();
			baseController.ProcessGuiPackage(baseController.ImprintComponents, guiPackage, settings);
			// The move off screen is not done here; it is deferred to the master controller's
			// UI-loaded callbacks.
			baseController.AddOnUiLoadedCallback(() =>
			{
				MasterController.MoveOffScreen(baseController.ImprintComponents);
			});
		}

		public void OnExit(MasterController baseController) { }
		public bool SupportsDragging { get { return false; } }
		public void OnMouseDrag(MasterController baseController, float xDragThisFrame) { }
		public void OnMouseDragStart(MasterController baseController) { }
		public void OnMouseDragStop(MasterController baseController) { }
		public void Update(MasterController baseController) { }
		public void UpdateAnimatingOn(MasterController baseController) { }
		public void OnShake(MasterController baseController) { }
		public void OnNewLevelLoaded(MasterController masterController) { }
		public void HideScreen(MasterController masterController) { }
	}
}
