/*
 * Component holding a PipeType setting, Normal by default, with no behaviour.
 */
using UnityEngine;

public class LineToPipeImporter : MonoBehaviour
{
    public PipeType pipeType = PipeType.Normal;
}
