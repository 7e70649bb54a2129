/*
 * Destroys this GameObject Lifetime seconds after it starts.
 */
using UnityEngine;

public class Selfdestruct : MonoBehaviour 
{
    public float Lifetime = 1.0f;

	void Start () 
    {
        Destroy(this.gameObject, Lifetime);
	}
}
