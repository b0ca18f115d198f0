/*
 * Steps an Animator through four cumulative states using keys: E moves forward and Q moves back.
 * Each key first sets a direction float and then applies the state. SetState clamps the index to
 * 0–3 and maps it onto the constructed, connected and satisfied bools, so each state adds one more
 * true flag.
 */
using UnityEngine;
public class AnimationTestController : MonoBehaviour
{
    private Animator _animator;
    private int currentIndex = 0;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    private void Start()
    {
        SetState();
    }

    private void SetState()
    {
        // The clamp writes back into the field. Pressing E at 3 keeps the index at 3 instead of
        // letting it drift to 4, so the next Q goes straight to 2.
        currentIndex = System.Math.Max(currentIndex, 0);
        currentIndex = System.Math.Min(currentIndex, 3);
        Debug.Log(currentIndex);

        switch (currentIndex)
        {
            case 0:
                _animator.SetBool("constructed", false);
                _animator.SetBool("connected", false);
                _animator.SetBool("satisfied", false);
                break;
            case 1:
                _animator.SetBool("constructed", true);
                _animator.SetBool("connected", false);
                _animator.SetBool("satisfied", false);
                break;
            case 2:
                _animator.SetBool("constructed", true);
                _animator.SetBool("connected", true);
                _animator.SetBool("satisfied", false);
                break;
            case 3:
                _animator.SetBool("constructed", true);
                _animator.SetBool("connected", true);
                _animator.SetBool("satisfied", true);
                break;
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.E))
        {
            currentIndex++;
            // The direction parameter changes in the same frame as the bools, and its sign shows
            // which way the step went: 1 for E, -1 for Q.
            _animator.SetFloat("constructionDirection", 1.0f);
            SetState();
        }

        if (Input.GetKeyDown(KeyCode.Q))
        {
            currentIndex--;
            _animator.SetFloat("constructionDirection", -1.0f);
            SetState();
        }
    }
}
