/*
 * Stores the object's local scale as it stands when Awake runs.
 */
using UnityEngine;

public class CachedScale : MonoBehaviour {
    public Vector3 scale;

    void Awake() {
        this.scale = gameObject.transform.localScale;
    }
}
