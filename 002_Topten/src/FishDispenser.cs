using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Runs a dispense cycle on a fish machine. Interact sets the animator's dispenseFish flag, and
/// Update follows the animator out of its FishIdle state and back in; only on that return does it
/// queue a RequestFishData action and start a cooldown. GetPrimaryVerb, IsInteractable, the tooltip
/// and the indicator all read the shared state in _dispensing, _leftIdle and _cooldownEndTime, so
/// interaction is refused from the press until the cooldown ends.
/// </summary>
public class FishDispenser : MonoBehaviour, IInteractable, TooltipProvider {
    public float interactionTime = 1;
    public float cooldownTime = 4;
    public BaseIndicator indicator;

    private Animator _animator;
    private bool _dispensing = false;
    private bool _leftIdle = false;
    public ParticleSystem getParticles;
    private TooltipElement _tooltip;

    /// <summary>
    /// -1 means no cooldown is pending; any value from zero up is the Time.time at which recharging
    /// ends.
    /// </summary>
    private float _cooldownEndTime = -1f;

    private void Awake() {
        _animator = GetComponent<Animator>();
    }

    private void Start() {
        if (indicator != null) {
            indicator.Init(!IsOnCooldown() && !_dispensing);
        }
    }

    private void Update() {
        bool isIdle = _animator.GetCurrentAnimatorStateInfo(0).IsName("FishIdle");

        // Clears the flag once the animator has left idle, so the flag is no longer set when the
        // animator returns to idle.
        if (_dispensing && !_leftIdle && !isIdle) {
            _leftIdle = true;
            _animator.SetBool("dispenseFish", false);
        }

        if (_dispensing && _leftIdle && isIdle) {
            _dispensing = false;
            _leftIdle = false;
            _cooldownEndTime = Time.time + cooldownTime;

            RequestFishData data = new();
            PiperMain.p.game.inputActionManager.add(data);

            SetIndicatorState();
        }

        // Polled so the indicator turns back on when the cooldown lapses, since nothing else runs
        // at that moment.
        if (_cooldownEndTime >= 0f && Time.time >= _cooldownEndTime) {
            _cooldownEndTime = -1f;
            SetIndicatorState();
        }
    }

    public void TriggerParticles() {
        Debug.Log("Fish parts");
        getParticles.Play();
    }

    private bool IsOnCooldown() {
        return _cooldownEndTime >= 0f && Time.time < _cooldownEndTime;
    }

    private void SetIndicatorState() {
        if (indicator != null) {
            indicator.SetState(!_dispensing && !IsOnCooldown(), false);
        }
    }

    float IInteractable.interactionTime() {
        return interactionTime;
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        errorMessage = "";

        if (_dispensing) {
            text = "Dispensing...";
            actionEnabled = false;
            return;
        }

        if (IsOnCooldown()) {
            // Rounded up, so 3.2 s left shows as "Recharging (4s)", and the text never reads 0s
            // while still recharging.
            float timeLeft = Mathf.Ceil(_cooldownEndTime - Time.time);
            text = $"Recharging ({timeLeft:F0}s)";
            actionEnabled = false;
            errorMessage = "Dispenser is recharging";
            return;
        }

        text = "Dispense Fish";
        actionEnabled = true;
    }

    public void Interact(InteractionMode interactionMode) {
        // Repeats the IsInteractable test so that a call while dispensing or recharging cannot
        // restart the cycle.
        if(!IsInteractable(interactionMode))
            return;
        _animator.SetBool("dispenseFish", true);
        _dispensing = true;
        _leftIdle = false;

        SetIndicatorState();
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return !_dispensing && !IsOnCooldown();
    }

    public GameObject GetGameObject() {
        return gameObject;
    }

    public List<VisualElement> createTooltips() {
        _tooltip = new TooltipElement();
        var header = new Label { text = "Fish Dispenser" };
        header.AddToClassList("hudtext-large");
        _tooltip.Add(header);

        var statusLabel = new Label { name = "fishStatus" };
        statusLabel.AddToClassList("hudtext");
        _tooltip.Add(statusLabel);
        return new List<VisualElement> { _tooltip };
    }

    public void updateTooltips() {
        var statusLabel = _tooltip?.Q<Label>("fishStatus");
        if (statusLabel == null) return;
        if (_dispensing) statusLabel.text = "Dispensing...";
        else if (IsOnCooldown()) statusLabel.text = $"Recharging: {Mathf.Ceil(_cooldownEndTime - Time.time):F0}s";
        else statusLabel.text = "Ready";
    }
}
