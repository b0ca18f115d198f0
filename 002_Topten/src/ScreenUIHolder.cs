/*
 * An empty Unity component that declares no fields, methods or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ScreenUIHolder : MonoBehaviour
{
}
