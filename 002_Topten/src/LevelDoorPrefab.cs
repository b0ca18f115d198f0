/*
 * Component holding a single LevelConnectionType setting, with no behaviour.
 */
using UnityEngine;

public class LevelDoorPrefab : MonoBehaviour
{
    public LevelConnectionType allowedConnectionType;
}
