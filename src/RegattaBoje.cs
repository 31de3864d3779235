/*
 * Holds a public array of decoration objects; Start does nothing.
 */
using UnityEngine;

public class RegattaBoje : MonoBehaviour
{
    public GameObject[] Decorations;

    void Start()
    {
    }
}
