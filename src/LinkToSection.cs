/*
 * Stores a GameObject reference, assigned in the Inspector, for other scripts to read.
 */
using UnityEngine;

public class LinkToSection : MonoBehaviour 
{
    public GameObject section;
}
