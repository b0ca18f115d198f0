/*
 * Shows a location name and sub-location. Setting either one removes the toast class and stamps
 * the time. UpdateElement must be called repeatedly, and it adds the class back once
 * displaySeconds have passed. -1 marks that no timer is running.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class LocationDisplayElement : VisualElement
{
    public string location
    {
        get => this.Q<Label>("location").text;
        set 
        { 
            this.Q<Label>("location").text = value; 
            ToastOut();
        }
    }
    public string subLocation
    {
        get => this.Q<Label>("sub-location").text;
        set
        { this.Q<Label>("sub-location").text = value; 
            ToastOut();
        }
    }

    float lastChangedTime = -1f;
    const float displaySeconds = 2f;

    public LocationDisplayElement()
    {
        var locationIndicator = new VisualElement();
        locationIndicator.AddToClassList("location-indicator");
        this.Add(locationIndicator);

        var locationClip = new VisualElement();
        locationClip.AddToClassList("location-clip");
        this.Add(locationClip);

        var locationContent = new VisualElement();
        locationContent.AddToClassList("location-content");
        locationClip.Add(locationContent);

        var location = new Label { name = "location" };
        location.AddToClassList("hudtext-large");
        locationContent.Add(location);

        var subLocation = new Label { name = "sub-location" };
        locationContent.Add(subLocation);

        // Starts with the toast class, the same state ToastIn restores.
        AddToClassList("toast");
    }

    private void ToastOut()
    {
        RemoveFromClassList("toast");
        lastChangedTime = Time.time;
    }
    private void ToastIn()
    {
        AddToClassList("toast");
        lastChangedTime = -1f;
    }

    public void UpdateElement()
    {
        // A name set at 10.0 s gets toast back on the first call after 12.0 s. Setting either
        // property again restarts the wait.
        if (lastChangedTime > -1.0f && Time.time > lastChangedTime + displaySeconds)
        {
            ToastIn();
        }
    }

    public new class UxmlFactory : UxmlFactory<LocationDisplayElement> { }
}
