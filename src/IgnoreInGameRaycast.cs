/*
 * Declares an empty component, so it only marks the objects it is attached to.
 */
using UnityEngine;

public class IgnoreInGameRaycast : MonoBehaviour
{

}
