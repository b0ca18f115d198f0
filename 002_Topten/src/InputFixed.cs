using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#nullable disable

/// <summary>
/// Fixed rate input that can still be used in an async contex
/// </summary>
public static class InputFixed
{
  private static bool[] validKeyCodes;
  private static bool[] downLatch;
  private static bool[] currentHeld;
  private static bool[] wasHeldAtTickStart;
  private static int maxValue;

  static InputFixed()
  {
    // KeyCode values have gaps, so a lookup table marks which indices are real keys and only those
    // are polled.
    HashSet<int> set = Enumerable.ToHashSet<int>(Enumerable.Cast<int>((IEnumerable) Enum.GetValues(typeof (KeyCode))));
    InputFixed.maxValue = Enumerable.Max((IEnumerable<int>) set);
    InputFixed.validKeyCodes = new bool[InputFixed.maxValue + 1];
    InputFixed.downLatch = new bool[InputFixed.maxValue + 1];
    InputFixed.currentHeld = new bool[InputFixed.maxValue + 1];
    InputFixed.wasHeldAtTickStart = new bool[InputFixed.maxValue + 1];
    for (int index = 0; index <= InputFixed.maxValue; ++index)
      InputFixed.validKeyCodes[index] = set.Contains(index);
  }

  /// <summary>
  /// Called every frame: presses are latched until the next fixed tick, so a press that lands
  /// between two ticks is not lost.
  /// </summary>
  public static void accumulateUpdate()
  {
    for (int index = 0; index <= InputFixed.maxValue; ++index)
    {
      if (InputFixed.validKeyCodes[index])
      {
        KeyCode key = (KeyCode) index;
        if (Input.GetKeyDown(key))
          InputFixed.downLatch[index] = true;
        InputFixed.currentHeld[index] = Input.GetKey(key);
      }
    }
  }

  /// <summary>
  /// Called at each fixed tick after the inputs are read: it records what was held at that point
  /// and clears the latches for the next interval.
  /// </summary>
  public static void update()
  {
    for (int index = 0; index <= InputFixed.maxValue; ++index)
    {
      InputFixed.wasHeldAtTickStart[index] = InputFixed.currentHeld[index];
      InputFixed.downLatch[index] = false;
    }
  }

  /// <summary>
  /// A key with an enum value outside 0 to maxValue throws here.
  /// </summary>
  public static bool GetKeyDown(KeyCode key) => InputFixed.downLatch[(int) key];

  public static bool GetKey(KeyCode key) => InputFixed.currentHeld[(int) key];

  public static bool GetKeyUp(KeyCode key)
  {
    // A key is up if it was held at the previous tick and is no longer held now.
    return InputFixed.wasHeldAtTickStart[(int) key] && !InputFixed.currentHeld[(int) key];
  }

  public static bool GetMouseButtonDown(int button)
  {
    // Buttons 0 to 6 map to seven consecutive KeyCode values starting at 323; negative values are
    // not checked.
    SUtil.ReleaseAssert(button <= 6, "");
    return InputFixed.GetKeyDown((KeyCode) (323 + button));
  }

  public static bool GetMouseButton(int button)
  {
    SUtil.ReleaseAssert(button <= 6, "");
    return InputFixed.GetKey((KeyCode) (323 + button));
  }

  public static bool GetMouseButtonUp(int button)
  {
    SUtil.ReleaseAssert(button <= 6, "");
    return InputFixed.GetKeyUp((KeyCode) (323 + button));
  }
}
