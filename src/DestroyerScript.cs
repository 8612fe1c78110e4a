/*
 * Destroys its own GameObject destroyDelay seconds after Start, through a named Invoke.
 */
using System;
using UnityEngine;

public class DestroyerScript : MonoBehaviour
{
    public float destroyDelay;

    private void Start ()
    {
        Invoke("customDestroy", destroyDelay);
    }

    private void customDestroy()
    {
        UnityEngine.Object.Destroy(gameObject);
    }
}
