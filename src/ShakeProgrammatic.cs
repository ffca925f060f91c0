/*
 * Jitters the object's transform around the pose captured when a shake starts, using a random
 * offset that shrinks every frame until it reaches zero, then snaps back to that pose. DoShake
 * records the pose and loads intensity and decay from the public settings. Setting startshake
 * triggers the same start on the next Update. The justZ, useRotation and staticZ flags choose
 * which parts of the transform are disturbed.
 */
using UnityEngine;

public class ShakeProgrammatic : MonoBehaviour
{
    private Vector3 OriginalPos;
    private Quaternion OriginalRot;
    private bool Shaking;
    private float CurrShakeIntensity;
    private float CurrShakeDecay;

    public bool staticZ;
    public bool justZ;

    public float ShakeIntensity = 0.3f;
    public float ShakeDecay = 0.02f;
    public bool useRotation = true;

    public bool startshake = false;
    void Start()
    {
        Shaking = false;
        CurrShakeIntensity = 0f;
        CurrShakeDecay = 0f;
    }

    void Update()
    {
        if (startshake)
        {
            DoShake();
            startshake = false;
        }
        if (CurrShakeIntensity > 0)
        {
            if (justZ)
            {
                // In this mode only the z component of the rotation is perturbed, by up to a fifth
                // of the intensity, and position is left alone.
                transform.rotation = new Quaternion(OriginalRot.x,
                                                OriginalRot.y,
                                                OriginalRot.z + Random.Range(-CurrShakeIntensity, CurrShakeIntensity) * 0.2f,
                                                OriginalRot.w);
                
            }
            else
            {
                transform.position = OriginalPos + Random.insideUnitSphere * CurrShakeIntensity;
                if (useRotation)
                {
                    transform.rotation = new Quaternion(OriginalRot.x + Random.Range(-CurrShakeIntensity, CurrShakeIntensity) * .2f,
                                                    OriginalRot.y + Random.Range(-CurrShakeIntensity, CurrShakeIntensity) * .2f,
                                                    OriginalRot.z + Random.Range(-CurrShakeIntensity, CurrShakeIntensity) * .2f,
                                                    OriginalRot.w + Random.Range(-CurrShakeIntensity, CurrShakeIntensity) * .2f);
                }
            }
            // The decay is taken once per frame, so the length depends on frame rate: with the
            // defaults 0.3 and 0.02 the shake lasts roughly 15 frames.
            CurrShakeIntensity -= CurrShakeDecay;
        }
        else if (Shaking)
        {
            // Runs once after the intensity reaches zero and restores the captured pose exactly.
            Shaking = false;
            transform.position = OriginalPos;
            transform.rotation = OriginalRot;
        }
        if (staticZ)
        {
            // Applied every frame, shaking or not; before the first shake OriginalPos is the zero
            // vector, so z is pinned to 0.
            transform.position = new Vector3(transform.position.x, transform.position.y, OriginalPos.z);
        }
    }

    public void DoShake()
    {
        // Calling this mid-shake captures the already displaced pose as the new origin.
        OriginalPos = transform.position;
        OriginalRot = transform.rotation;

        CurrShakeIntensity = ShakeIntensity;
        CurrShakeDecay = ShakeDecay;
        Shaking = true;
    }
}
