using UnityEngine;

/** THE BASE CLASS OF ALL INDICATORS
* Any indicator component that responds to discrete on-off digital messages
* will inherit from the Indicator class. If your child has continuous floating point messages and needs smooth changes, see
* BaseContinuousIndicator instead
*
*   - On-Off messages are sent to your indicator by calling SetState(true) /SetState(false)
*
*   - You NEED to define your version of SetStateOn(bool skip) and SetStateOff(bool skip)
*   	   Remember to include skip in your interface. When indicators have chained sequences, sometimes override behavior
*         may be necessary.
*
*    - You MAY exend Init(bool startingState) if you're initializing variables is not enough. Remember
*          to call the parent's Init(startingState) at the end of your Init
*
*    - For smooth tween based indicators, extend BaseTweenIndicator and drive your indicator
*      from its progress variable. See BaseTweenIndicator's SetStateOn and SetStateOff methods as an example,
*      where skip makes the tween jump instantly instead of playing smoothly.
 */
public class BaseIndicator : MonoBehaviour
{
    private bool _state;
    public BaseIndicator[] childIndicators; //Make indicator objects with many inputs to chain indicators here

    public bool latching = false; //when on, this indicator can only go from off to on, not back
    public bool inverted = false;//When on, internal state will be inverted. SetState(true) will run the variables/functions for SetStateOff

    public virtual void Awake()
    {
        //Placeholder for more robust indicator functions
    }

    public virtual void Start()
    {
        //Placeholder for more robust indicator functions
    }

    /**
     * Extend this function as desired and do your initialization stuff here.
     * SHOULD ALWAYS CALL Base.Init(startingState) at the end even after you've changed stuff!
     */
    public virtual void Init(bool startingState)
    {
        _state = startingState;
        // Init always forces the handler with skip so the start state shows at once, even when it
        // equals the current state.
        OnStateChanged(true);

        foreach(var child in childIndicators)
        {
            // Each child is started in the same state, and children are started after their
            // parent.
            child.Init(startingState);
        }
    }

    public void Init()
    {
        Init(false);
    }

    /**
     * Use this when you absolutely need to set the internal indicator state without calling the idemptotency and latching
     * check that comes with SetState(bool, bool) - DANGER!!!
     */
    public void OverrideState(bool state, bool skip = false)
    {
        // Skips the latching and no-change checks, so a latched indicator can be turned off here.
        _state = state;
        OnStateChanged(skip);
    }

    /**
     * Use this function if you want to change the indicator from either on to off
     *
     * inState defines what on or off is, as defined by the indicator prototype on initialization (true = on, false = off)
     * skip bypasses interpolation, in case you want to quickly snap to either on or off
     */
    public void SetState(bool inState, bool skip = false)
    {
        //Early out for latched objects
        //A latching indicator ignores off messages
        if (!inState && latching)
            return;

        // Repeats of the current state do nothing, so the handlers run only on real changes.
        if (inState != _state)
        {
            _state = inState;
            OnStateChanged(skip);
        }
    }

    /**
     * This function handles our overloaded idea of state, taking inversion into account.
     */
    private void OnStateChanged(bool skip = false)
    {
        //If inverted, we invert the current variable meaning
        if (_state)
        {
            if (inverted)
            {
                // inverted only swaps which handler runs; _state still holds the raw input.
                SetStateOff(skip);
            }
            else
                SetStateOn(skip);
        }
        else
        {
            if (inverted)
            {
                SetStateOn(skip);
            }
            else
                SetStateOff(skip);
        }
    }

    /**
     * This method is for indicators that want to handle a state change when the state is ON.
     * Typically you will call SetChildrenState() after you do your functions, but setting
     * object children may not always be your order of the day
     */
    protected virtual void SetStateOn(bool skip = false)
    {
        // Children get the plain on/off value, not the inverted one, and not the skip flag.
        SetChildrenState(true);
    }

    /**
     * This method is for indicators that want to handle a state change when the state is OFF.
     * Typically you will call SetChildrenState() after you do your functions, but setting
     * object children may not always be your order of the day
     */
    protected virtual void SetStateOff(bool skip = false)
    {
        SetChildrenState(false);
    }

    /*
     * This method will handle switching between ON and OFF, and the indicator variation of ON and OFF depends on the
     * state of inverted. ON and OFF here are the HIGH and LOW states - not current.
     */
    protected virtual void SetChildrenState(bool state)
    {
        foreach(var child in childIndicators)
        {
            // Children pass through their own latching and inversion checks.
            child.SetState(state);
        }
    }
}
