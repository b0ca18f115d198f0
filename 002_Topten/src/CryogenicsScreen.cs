/*
 * Shows two counts, stored and active, laid out once by BuildScreen and refreshed on every
 * UpdateScreen from the game's player count and world data. The placeholder texts set at build
 * time are replaced on the first update.
 */
using DG.Tweening;
using Unity.Mathematics;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;

public class CryogenicsScreen : ScreenController
{
	/// <summary>
	/// Kept as fields because UpdateScreen rewrites their text on every call.
	/// </summary>
	private Label humansStoredLabel;
	private Label humansActiveLabel;
	
	protected override void BuildScreen (string screenName = "")
	{
		base.BuildScreen ("cargo.status");

		var content = doc.rootVisualElement.Q<VisualElement>("content");
		content.AddToClassList("right-justify");

		humansStoredLabel = new Label { text = "4,999,999,999" };
		humansStoredLabel.AddToClassList("count");
		content.Add(humansStoredLabel);

		var storedCaption = new Label { text = "Humans in storage" };
		storedCaption.AddToClassList("label");
		content.Add(storedCaption);

		var spacer = new VisualElement();
		spacer.AddToClassList("spacer");
		content.Add(spacer);

		humansActiveLabel = new Label { text = "1" };
		humansActiveLabel.AddToClassList("count");
		content.Add(humansActiveLabel);

		var activeCaption = new Label { text = "Humans active" };
		activeCaption.AddToClassList("label");
		content.Add(activeCaption);
	}

	protected override void UpdateScreen ()
	{
		base.UpdateScreen();
		
		int active = PiperMain.p.game.ActivePlayerCount();
		// The stored count is the fixed total minus the wasted count minus the active count. For
		// example, 100 wasted and 1 active gives 4,999,999,899.
		ulong stored = 5000000000ul - PiperMain.p.game.world.data.humansWasted
			- (ulong) active;
		
		// "N0" formats with group separators and no decimals, matching the placeholder style.
		humansActiveLabel.text = active.ToString("N0");
		humansStoredLabel.text = stored.ToString("N0");
	}
}
