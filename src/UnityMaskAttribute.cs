/*
 * Declares a PropertyAttribute marker that carries no data.
 */
using UnityEngine;

public class UnityMaskAttribute : PropertyAttribute
{
    public UnityMaskAttribute() { }
}
