/*
 * Base class for in-game terminal screens built with UI Toolkit. Unity calls Awake, then Start,
 * then Update every frame. Awake fetches the UIDocument and attaches the stylesheet, Start builds
 * a header, content area and footer once through the virtual BuildScreen, and Update refreshes the
 * screen through the virtual UpdateScreen. Subclasses override both methods, call the base first,
 * and add their widgets to the element named content.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class ScreenController : MonoBehaviour
{
    protected UIDocument doc;

    public StyleSheet styles;

    /// <summary>
    /// Per-button interaction flags and verb text; each starts disabled with an empty verb unless a
    /// subclass sets it.
    /// </summary>
    protected bool leftClickEnabled;
    protected string leftClickVerb = "";
    public bool LeftClickEnabled => leftClickEnabled;
    public string LeftClickVerb => leftClickVerb;

    protected bool rightClickEnabled;
    protected string rightClickVerb = "";
    public bool RightClickEnabled => rightClickEnabled;
    public string RightClickVerb => rightClickVerb;

    protected bool scrollEnabled;
    protected string scrollVerb = "";
    public bool ScrollEnabled => scrollEnabled;
    public string ScrollVerb => scrollVerb;

    /// <summary>
    /// Both are in seconds; currentTime is recomputed at the start of every UpdateScreen, so
    /// subclasses must call the base before reading it.
    /// </summary>
    protected double shipLaunchTime;
    protected double currentTime;
    
    private void Awake()
    {
        doc = GetComponent<UIDocument>();
        doc.rootVisualElement.styleSheets.Add(styles);

        // Launch time is Unity's clock at Awake shifted by a fixed number of seconds.
        shipLaunchTime = Time.time + 2365200000d;
    }

    private void Start()
    {
        BuildScreen();
    }

    private void Update()
    {
        UpdateScreen();
    }

    protected virtual void BuildScreen(string screenName = "")
    {
        doc.rootVisualElement.AddToClassList("screen");

        // The order of these calls is the order in which the three parts appear in the root
        // element.
        BuildHeader();
        BuildContent();
        BuildFooter(screenName);
    }

    protected void BuildContent()
    {
        VisualElement content = new VisualElement
        {
            name = "content"
        };
        content.AddToClassList("content");
        
        doc.rootVisualElement.Add(content);
    }

    protected void BuildHeader()
    {
        var header = new VisualElement();
        header.AddToClassList("header");

        doc.rootVisualElement.Add(header);

        header.Add(new Label
        {
            text = "ship OS v3.541125"
        });

        var dateTime = new Label
        {
            name = "shipdate",
            text = "date string"
        };
        dateTime.AddToClassList("right-justify");
        header.Add(dateTime);
    }

    protected void BuildFooter(string screenName = "")
    {
        var footer = new VisualElement();
        footer.AddToClassList("footer");
        
        doc.rootVisualElement.Add(footer);

        footer.Add(new Label
        {
            text = screenName
        });
    }

    public virtual void BasicInteraction(InteractionMode mode, SCInputButton button)
    {

    }

    protected virtual void UpdateScreen()
    {
        // Current ship time is launch time plus the prior phase plus simulation ticks converted to
        // seconds.
        currentTime = shipLaunchTime + Constants.timeAlreadyUnderway + (PiperMain.p.game.world.data.currentTick / Constants.TICKS_PER_SECOND);
        
        // Reads the total as Unix seconds, cut to a whole second, so it can be shown as a calendar
        // date and time.
        var time = DateTimeOffset.FromUnixTimeSeconds((long)currentTime);
        var dateFormat = time.ToString("HH:mm dd/MM/yyyy");
        
        var dateTimeElem = doc.rootVisualElement.Q<Label>("shipdate");
        dateTimeElem.text = dateFormat;
    }
}
