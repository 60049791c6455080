/*
 * Holds inspector settings on an animal prefab; MovingObject's constructor reads the stars object
 * and takes footprint instances from it.
 */
using Assets.Scripts;
using Assets.Scripts.Level;
using UnityEngine;

public class MovingObjectProperties : MonoBehaviour
{
    public MovingObjectTypeEnum MovingObjectType;
    public float VelocityX, VelocityY;

    public float Radius;
    public float Density;

    public Transform Footprint;
    public Vector3 StarsPosition;
    public GameObject Stars;

    /// <summary>
    /// Each call makes a new footprint instance at z -999 under the shared Footprints node,
    /// creating that node if needed.
    /// </summary>
    public Transform GetFootprint()
    {
        GameObject footprintHolder = UnityExtensions.GetOrCreateNode("Footprints");
        var footprint = (Transform)Instantiate(Footprint, new Vector3(0, 0, -999), new Quaternion());
        footprint.parent = footprintHolder.transform;
        return footprint;
    }

    public void Start()
    {
        // Starts the Stationary clip at a random point in its length, so animals of the same type
        // do not idle in step.
        animation["Stationary"].time = Random.Range(0f, 1f) * animation["Stationary"].length;
    }
}
