/*
 * Component whose only data is a reference to a PipeBody.
 */
using UnityEngine;

public class PipeBodySelectionRedirect : MonoBehaviour
{
    public PipeBody redirectTo;
}
