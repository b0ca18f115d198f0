/*
 * Builds a translucent debug panel with a title label, a section of lag labels and a shadow
 * statistics label, in a monospace OS font when one is found. updateFromCamera and
 * updateFromNetwork are separate refresh calls, and each fills only its own labels. The network
 * refresh branches on whether it receives a Server, a Client or anything else. It resizes the lag
 * section to the needed count before writing into it.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UIElements;

public class DebugHudPanelElement : VisualElement
{  
    /// <summary>
    /// Static, so the OS font lookup happens once for the type. The constructor applies the font
    /// only when this lookup returned one.
    /// </summary>
    private static readonly Font monoFont = Font.CreateDynamicFontFromOSFont(new string[] { "Consolas", "Courier New", "Menlo", "Monaco", "DejaVu Sans Mono", 
        "Liberation Mono", "monospace" }, 12);

    private readonly Label titleLabel;
    private readonly VisualElement netSection;
    private readonly Label shadowLabel;

    public bool visible
    {
        get => _visible;
        set
        {
            _visible = value;
            // The bool is kept alongside the style so updateFromNetwork can skip its work cheaply
            // while the panel is hidden.
            style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }
    private bool _visible = true;

    public DebugHudPanelElement()
    {
        style.backgroundColor = new Color(0, 0, 0, 0.5f);
        style.paddingLeft = 6;
        style.paddingRight = 6;
        style.paddingTop = 4;
        style.paddingBottom = 4;
        style.alignSelf = Align.FlexStart;
        if (monoFont != null)
            style.unityFontDefinition = new StyleFontDefinition(FontDefinition.FromFont(monoFont));

        titleLabel = new Label();
        Add(titleLabel);

        netSection = new VisualElement();
        Add(netSection);

        shadowLabel = new Label();
        Add(shadowLabel);
    }

    public void updateFromCamera(Camera camera)
    {
        int lightCount = camera.GetUniversalAdditionalCameraData().lightCullingState.lastShadowRequestCount;
        // The figure in parentheses uses integer division, so 13 requests shows 2. Unlike
        // updateFromNetwork, this runs even while the panel is hidden.
        shadowLabel.text = $"Shadow request count: {lightCount} ({lightCount / 6})";
    }
    
    public void updateFromNetwork(NetworkManager networkManager)
    {
        if (!visible) return;

        switch (networkManager)
        {
            case Server server:
                ulong serverTick = PiperMain.p.game.world.data.currentTick;
                titleLabel.text = $"server tick: {serverTick}";

                // The snapshot's order decides which label shows which client. Labels are reused
                // between calls and only their text is rewritten.
                var clientLag = (server).getClientLagSnapshot(serverTick);
                EnsureNetLabelsMatchChildCount(netSection, clientLag.Count);
                for (int i = 0; i < clientLag.Count; i++)
                {
                    var clientLagElem = (Label)netSection[i];
                    // Ticks are divided by 60 to give seconds, so 90 ticks behind reads 1.50s. The
                    // ,4 format right-aligns the tick count to four characters.
                    float seconds = clientLag[i].ticksBehind / 60.0f;
                    clientLagElem.text = $"{clientLag[i].name}: {seconds:F2}s behind ({clientLag[i].ticksBehind,4} ticks)";
                }
                break;
            case Client client:
                titleLabel.text = "net";
                EnsureNetLabelsMatchChildCount(netSection, 1);

                ulong ticksBehind = client.getTicksBehind();
                float secondsBehind = ticksBehind / 60.0f;
                ((Label)netSection[0]).text = $"behind server: {secondsBehind:F2}s ({ticksBehind,4} ticks)"; 
                break;
            default:
                titleLabel.text = "";
                // Anything that is neither a Server nor a Client, null included, clears the title
                // and empties the lag section.
                EnsureNetLabelsMatchChildCount(netSection, 0);
                break;
        }
    }

    // Make the number of Labels in netSection equal to the desired count
    private static void EnsureNetLabelsMatchChildCount(VisualElement element, int desired)
    {
        // Only Labels are ever added here, which keeps the (Label) casts in updateFromNetwork
        // valid.
        while (element.childCount < desired)
            element.Add(new Label());           // grow

        while (element.childCount > desired)
            element.RemoveAt(element.childCount - 1);  // shrink
    }
}
