/*
 * Builds a scrolling list of entries, each a name with a fixed "[stored]" label beside it, and
 * moves that list when scroll input arrives. BuildScreen fills the scroll view once.
 * BasicInteraction reads that view, so BuildScreen must have run before any scroll input is
 * handled.
 */
using DG.Tweening;
using Unity.Mathematics;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;

public class CrewScreen : ScreenController
{
	/// <summary>
	/// Created in BuildScreen and kept so BasicInteraction can shift its offset later.
	/// </summary>
	private ScrollView scrollView;
	/// <summary>
	/// Offset change for each unit of mouse wheel delta.
	/// </summary>
	private const float ScrollStep = 30f;

	protected override void BuildScreen (string screenName = "")
	{
		// The screenName argument is ignored, and the base layout is always built under
		// "cargo.status".
		base.BuildScreen ("cargo.status");
		this.scrollEnabled = true;
		this.scrollVerb = "Scroll";

		var content = doc.rootVisualElement.Q<VisualElement> ("content");
		content.AddToClassList ("crewlist");

		var heading = new Label { text = "Cargo status" };
		heading.AddToClassList ("heading");
		content.Add (heading);

		scrollView = new ScrollView(ScrollViewMode.Vertical);
		// Both scrollbars are hidden, so the list moves only through BasicInteraction.
		scrollView.verticalScrollerVisibility = ScrollerVisibility.Hidden;
		scrollView.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
		scrollView.AddToClassList("crew-scroll");
		content.Add(scrollView);
		
		var humans = new string[] {
			"Captain Elena Voss", "Commander Rajesh Nakamura", "Lieutenant Sofia Kowalski",
			"Chief Engineer Marcus Chen", "Engineer Amara Okonkwo", "Dr. Isaac Brenner",
			"Dr. Yuki Tanaka", "Lieutenant Zara Hassan", "Security Chief James Park",
			"Operations Officer Lucia Fernández", "Ensign Dmitri Volkov", "Dr. Kenji Sato",
			"Dr. Nadia Petrov", "Lieutenant Kyle Anderson", "Dr. Linnea Andersen",
			"Warrant Officer Jamal Williams", "Ensign Priya Sharma", "Dr. Kwame Mensah",
			"Dr. Erik Johansson"
		};

		// Each name becomes one row, in array order, holding the name and a right-aligned status
		// label.
		foreach (var human in humans)
		{
			var entry = new VisualElement();
			entry.AddToClassList("crewbox");

			var nameLabel = new Label { text = human };
			nameLabel.AddToClassList("small");
			entry.Add(nameLabel);
			
			var value = new Label { text = "[stored]" };
			value.AddToClassList("small");
			value.AddToClassList("blue");
			value.AddToClassList("right");
			entry.Add(value);
			
			scrollView.Add(entry);
		}
	}
	
	public override void BasicInteraction (InteractionMode mode, SCInputButton button)
	{
		if (button == SCInputButton.Scroll)
		{
			// A positive wheel delta lowers the vertical offset. For example, offset 90 with delta
			// 1 gives 90 - 1 * 30 = 60. The horizontal offset is reset to 0 on every scroll.
			scrollView.scrollOffset = new Vector2(0f, scrollView.scrollOffset.y - Input.mouseScrollDelta.y * ScrollStep);
		}
	}
}
