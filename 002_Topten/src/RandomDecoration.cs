/*
 * Leaves one randomly chosen child active and all others inactive; the int Random.Range excludes
 * childCount.
 */
using UnityEngine;

public class RandomDecoration : MonoBehaviour
{
    public void MakeRandomSelection() {
        int childCount = transform.childCount;
        int randomChildIndex = Random.Range(0, childCount);
        for (int i = 0; i < childCount; i++) {
            transform.GetChild(i).gameObject.SetActive(i == randomChildIndex);
        }
    }
}
