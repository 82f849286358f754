/*
 * Frames a group of transforms from a fixed angle. Each LateUpdate drops destroyed targets, takes
 * the axis-aligned bounds of their positions, and eases the camera toward a point behind the
 * bounds centre along its own forward axis. The distance grows with the group's wider horizontal
 * extent and is clamped between minDistance and maxDistance. Targets are managed through
 * AddTarget, RemoveTarget and ClearTargets.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraFollowGroup : MonoBehaviour
{
    [Header("Objetivos")]
    [SerializeField] private List<Transform> targets = new List<Transform>();

    [Header("Rotación fija de la cámara")]
    [SerializeField] private Vector3 fixedEulerAngles = new Vector3(50f, 0f, 0f);

    [Header("Distancia")]
    [SerializeField] private float baseDistance = 12f;
    [SerializeField] private float distancePerUnit = 0.8f;
    [SerializeField] private float minDistance = 10f;
    [SerializeField] private float maxDistance = 22f;

    [Header("Desplazamiento del encuadre")]
    [SerializeField] private Vector3 framingOffset = Vector3.zero;

    [Header("Suavizado")]
    [SerializeField] private float moveSmoothTime = 0.2f;

    /// <summary>
    /// Running velocity used by SmoothDamp, carried from one frame to the next.
    /// </summary>
    private Vector3 velocity;

    /// <summary>
    /// LateUpdate lets the targets finish moving for the frame before the camera follows them.
    /// </summary>
    private void LateUpdate()
    {
        RemoveNullTargets();

        if (targets.Count == 0)
        {
            return;
        }

        // Mantener rotación siempre fija
        Quaternion desiredRotation = Quaternion.Euler(fixedEulerAngles);
        // The rotation is set before forward is read below, so the pull-back direction always
        // matches the fixed angle.
        transform.rotation = desiredRotation;

        // Calcular posición media al grupo
        Bounds bounds = GetTargetsBounds();
        Vector3 centerPoint = bounds.center + framingOffset;

        // Distancia dinámica según tamaño del grupo
        float maxSize = Mathf.Max(bounds.size.x, bounds.size.z);
        // For example, targets spread 5 units on X and 3 on Z give 12 + 5 × 0.8 = 16, which lies
        // inside the 10–22 range. A lone target gives a size of 0 and a distance of 12. Spread in
        // height (Y) is ignored.
        float desiredDistance = baseDistance + maxSize * distancePerUnit;
        desiredDistance = Mathf.Clamp(desiredDistance, minDistance, maxDistance);

        // Mantenerse alineada usando su propio eje forward
        Vector3 desiredPosition = centerPoint - transform.forward * desiredDistance;

        transform.position = Vector3.SmoothDamp(
            transform.position,
            desiredPosition,
            ref velocity,
            moveSmoothTime
        );
    }

    private Bounds GetTargetsBounds()
    {
        // Needs at least one target, which LateUpdate guarantees. The box starts with zero size at
        // the first position and grows to include the rest.
        Bounds bounds = new Bounds(targets[0].position, Vector3.zero);

        for (int i = 1; i < targets.Count; i++)
        {
            bounds.Encapsulate(targets[i].position);
        }

        return bounds;
    }

    private void RemoveNullTargets()
    {
        // Runs backwards so that RemoveAt doesn't shift entries that have not been visited yet.
        // Unity's equality also treats destroyed transforms as null here.
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            if (targets[i] == null)
            {
                targets.RemoveAt(i);
            }
        }
    }

    public void AddTarget(Transform target)
    {
        // Null and duplicate targets are ignored, so a target is never counted twice.
        if (target == null || targets.Contains(target))
        {
            return;
        }

        targets.Add(target);
    }

    public void RemoveTarget(Transform target)
    {
        if (target == null)
        {
            return;
        }

        targets.Remove(target);
    }

    public void ClearTargets()
    {
        targets.Clear();
    }
}
