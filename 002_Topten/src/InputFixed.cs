/*
 * Samples Unity key state every frame and serves it at a tick rate. accumulateUpdate must run each
 * frame: it latches presses and records which keys are held. update closes a tick: it snapshots
 * the held state and clears the latches. A press seen in any frame between two update calls
 * therefore stays visible to GetKeyDown until the next update. GetKeyUp compares the snapshot with
 * the current held state. Mouse buttons map onto the KeyCode range that starts at Mouse0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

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
    // KeyCode values are sparse, so the arrays are sized by the largest value, and validKeyCodes
    // marks which indexes are real codes to poll.
    HashSet<int> set = Enum.GetValues(typeof(KeyCode)).Cast<int>().ToHashSet();
    maxValue = set.Max();
    validKeyCodes = new bool[maxValue + 1];
    downLatch = new bool[maxValue + 1];
    currentHeld = new bool[maxValue + 1];
    wasHeldAtTickStart = new bool[maxValue + 1];
    for (int index = 0; index <= maxValue; ++index)
      validKeyCodes[index] = set.Contains(index);
  }

  public static void accumulateUpdate()
  {
    for (int index = 0; index <= maxValue; ++index)
    {
      if (validKeyCodes[index])
      {
        KeyCode key = (KeyCode) index;
        if (Input.GetKeyDown(key))
          downLatch[index] = true;
        currentHeld[index] = Input.GetKey(key);
      }
    }
  }

  public static void update()
  {
    for (int index = 0; index <= maxValue; ++index)
    {
      wasHeldAtTickStart[index] = currentHeld[index];
      downLatch[index] = false;
    }
  }

  public static bool GetKeyDown(KeyCode key) => downLatch[(int) key];

  public static bool GetKey(KeyCode key) => currentHeld[(int) key];

  public static bool GetKeyUp(KeyCode key)
  {
    return wasHeldAtTickStart[(int) key] && !currentHeld[(int) key];
  }

  public static bool GetMouseButtonDown(int button)
  {
    // The button must be at most 6, which covers Mouse0 through Mouse6.
    SUtil.ReleaseAssert(button <= 6, "");
    return GetKeyDown(KeyCode.Mouse0 + button);
  }

  public static bool GetMouseButton(int button)
  {
    SUtil.ReleaseAssert(button <= 6, "");
    return GetKey(KeyCode.Mouse0 + button);
  }

  public static bool GetMouseButtonUp(int button)
  {
    SUtil.ReleaseAssert(button <= 6, "");
    return GetKeyUp(KeyCode.Mouse0 + button);
  }
}
