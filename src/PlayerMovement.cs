/*
 * Moves a Rigidbody character from move and dash events raised by an input reader, setting
 * horizontal velocity and facing each physics step while keeping vertical velocity. The input
 * handlers only store the latest stick value or start a dash coroutine, and FixedUpdate and the
 * coroutine do the physics work through the shared isDashing, canDash and dashDirection fields.
 * While a dash runs, FixedUpdate skips its own velocity write so the coroutine owns the velocity,
 * and a cooldown then delays the next dash. Walk loop audio, dash sound, dust particles and
 * animator parameters follow the same state, and the walk loop, dust and animator are reset when
 * the component is disabled.
 */
using System.Collections;
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    [Header("Input")]
    [SerializeField] private InputReader inputReader;

    [Header("Movement")]
    public float moveSpeed = 5f;
    public float rotationSpeed = 10f;

    [Header("Animation")]
    [SerializeField] private Animator animator;
    [SerializeField] private PlayerCarryController carryController;
    [SerializeField] private string speedParameterName = "Speed";
    [SerializeField] private string isCarryingParameterName = "IsCarrying";
    [SerializeField] private string isDashingParameterName = "IsDashing";
    /// <summary>
    /// Passed as the damp time to SetFloat, so the Speed parameter eases toward its target over
    /// roughly this many seconds instead of jumping.
    /// </summary>
    [SerializeField] private float animationDampTime = 0.08f;

    [Header("Dash")]
    public float dashSpeed = 12f;
    public float dashDuration = 0.15f;
    public float dashCooldown = 0.6f;

    [Header("Particles - Dash")]
    [SerializeField] private GameObject dashDustRoot;
    [SerializeField] private bool clearDashParticlesOnStart = true;

    [Header("Audio - Walk")]
    [SerializeField] private AudioSource walkLoopSource;
    [SerializeField] private AudioClip walkLoopSound;
    /// <summary>
    /// When on, each unassigned source gets its own AudioSource added to this GameObject, so walk
    /// and dash end up on two separate components.
    /// </summary>
    [SerializeField] private bool createAudioSourceIfMissing = true;
    [Range(0f, 3f)]
    [SerializeField] private float walkVolumeMultiplier = 1f;
    [Range(0f, 1f)]
    [SerializeField] private float walkSpatialBlend = 0.9f; // 0 = 2D, 1 = 3D
    [SerializeField] private float walkMinDistance = 1.5f;
    [SerializeField] private float walkMaxDistance = 20f;

    [Header("Audio - Dash")]
    [SerializeField] private AudioSource dashSfxSource;
    [SerializeField] private AudioClip dashSound;
    [Range(0f, 3f)]
    [SerializeField] private float dashVolumeMultiplier = 1f;
    [Range(0f, 1f)]
    [SerializeField] private float dashSpatialBlend = 0.9f; // 0 = 2D, 1 = 3D
    [SerializeField] private float dashMinDistance = 1.5f;
    [SerializeField] private float dashMaxDistance = 20f;

    private Rigidbody rb;
    private Vector2 moveInput;
    private bool isDashing;
    /// <summary>
    /// Stays false from dash start until the cooldown ends, so presses are blocked both during the
    /// dash and after it, unlike isDashing which covers only the dash itself.
    /// </summary>
    private bool canDash = true;
    private Vector3 dashDirection;

    /// <summary>
    /// Filled from the dust root's children, inactive ones included, and rebuilt lazily whenever it
    /// is null or empty.
    /// </summary>
    private ParticleSystem[] dashDustParticleSystems;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();

        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        if (carryController == null)
        {
            carryController = GetComponent<PlayerCarryController>();
        }

        CacheDashParticles();
        EnsureAudioSources();
        // Clearing here deactivates the dust root, so no dust shows before the first dash.
        StopDashParticles(true);
    }

    private void OnEnable()
    {
        // On s'abonne aux events de l'InputReader
        if (inputReader != null)
        {
            // These subscriptions are paired with the removals in OnDisable; with no InputReader
            // assigned, the character receives no input at all.
            inputReader.MoveEvent += OnMove;
            inputReader.DashEvent += OnDash;
        }
    }

    private void OnDisable()
    {
        // Très important : on se désabonne proprement
        if (inputReader != null)
        {
            inputReader.MoveEvent -= OnMove;
            inputReader.DashEvent -= OnDash;
        }

        // Sound, dust, dash flags and animator state are reset on disable so nothing remains
        // playing or stuck in the dash pose, and a dash cut short by a deactivation can start again.
        isDashing = false;
        canDash = true;
        StopWalkLoop();
        StopDashParticles(true);
        ResetAnimationParameters();
    }

    private void FixedUpdate()
    {
        // The dash coroutine writes the velocity during a dash, so returning early keeps the
        // normal movement code from overwriting it; passing 1 holds the animator Speed at full.
        if (isDashing)
        {
            // Stopper la rotation automatique pendant le dash
            rb.angularVelocity = Vector3.zero;

            StopWalkLoop();
            UpdateAnimatorParameters(1f);

            return;
        }

        // Conversion 2D -> 3D
        Vector3 move = new Vector3(moveInput.x, 0f, moveInput.y);

        // Velocity = vitesse horizontale, on garde la vélocité verticale actuelle
        rb.linearVelocity = new Vector3(
            move.x * moveSpeed,
            rb.linearVelocity.y,
            move.z * moveSpeed
        );

        // Rotation du perso vers la direction déplacée
        if (move.sqrMagnitude > 0.001f)
        {
            Quaternion targetRot = Quaternion.LookRotation(move);
            // The Slerp factor is a fraction of the remaining angle, not a fixed turn rate: with
            // rotationSpeed 10 and a 0.02 s fixed step, each step closes 20% of the gap, easing
            // out as the facing nears the target.
            rb.MoveRotation(Quaternion.Slerp(rb.rotation, targetRot, rotationSpeed * Time.fixedDeltaTime));
            // Called every moving step; it only starts playback when the source is idle, so
            // repeated calls just refresh volume and distances.
            StartOrUpdateWalkLoop();
        }
        else
        {
            StopWalkLoop();
        }

        // Horizontal speed scales with stick tilt, so a half-tilted stick (0.5) moves at 2.5 with
        // moveSpeed 5 and drives the animator Speed at 0.5.
        UpdateAnimatorParameters(move.magnitude);

        // Empêcher le Rigidbody de tourner tout seul
        rb.angularVelocity = Vector3.zero;
    }

    private void OnMove(Vector2 value)
    {
        moveInput = value;
    }

    private void OnDash()
    {
        // Ignores presses while dashing or cooling down.
        if (!canDash || isDashing)
            return;

        // Direction du dash : soit direction actuelle, soit au moins devant
        Vector3 inputDir = new Vector3(moveInput.x, 0f, moveInput.y);
        // Below a squared length of 0.001 (about 0.03 of tilt) the input counts as none;
        // normalizing makes dash speed independent of how far the stick is pushed.
        if (inputDir.sqrMagnitude > 0.001f)
        {
            dashDirection = inputDir.normalized;
        }
        else
        {
            // Only x and z of this direction are used by the coroutine, so a tilted forward vector
            // never changes vertical velocity.
            dashDirection = transform.forward;
        }

        PlayDashSound();
        StartCoroutine(DashCoroutine());
    }

    private void UpdateAnimatorParameters(float movementAmount)
    {
        if (animator == null)
            return;

        float targetSpeed = Mathf.Clamp01(movementAmount);
        bool isCarrying = IsCarryingObject();
        // The damped overload moves toward the target each call, while ResetAnimationParameters
        // sets Speed without damping so it snaps straight to 0.
        animator.SetFloat(speedParameterName, targetSpeed, animationDampTime, Time.fixedDeltaTime);
        animator.SetBool(isCarryingParameterName, isCarrying);
        animator.SetBool(isDashingParameterName, isDashing);
    }

    private void ResetAnimationParameters()
    {
        if (animator == null)
            return;

        animator.SetFloat(speedParameterName, 0f);
        animator.SetBool(isCarryingParameterName, false);
        animator.SetBool(isDashingParameterName, false);
    }

    private bool IsCarryingObject()
    {
        if (carryController == null)
            return false;

        return carryController.IsCarrying;
    }

    private IEnumerator DashCoroutine()
    {
        // StartCoroutine runs this body up to the first yield immediately, so the flags are
        // already set before OnDash returns and a second press in the same frame is rejected.
        isDashing = true;
        canDash = false;

        StopWalkLoop();
        PlayDashParticles();
        UpdateAnimatorParameters(1f);

        float elapsed = 0f;

        while (elapsed < dashDuration)
        {
            // A zero dashDuration skips the loop, so this division never runs with a zero divisor.
            float t = elapsed / dashDuration;
            // Petite courbe : au début plus fort, ensuite ça ralentit
            float speedFactor = 1f - t;

            // The multiplier 1 + (1 - t) falls linearly from 2 toward 1; with a 0.15 s dash and
            // 0.02 s steps the loop runs about eight times, last multiplier near 1.07, so
            // dashSpeed 12 goes from 24 down to about 12.8.
            rb.linearVelocity = new Vector3(
                dashDirection.x * dashSpeed * (1f + speedFactor),
                rb.linearVelocity.y,
                dashDirection.z * dashSpeed * (1f + speedFactor)
            );

            elapsed += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        // Stopping without clearing leaves the dust root active so already emitted particles can
        // finish fading.
        StopDashParticles(false);
        isDashing = false;

        // The animator gets the current input right away; the dash velocity itself stays until the
        // next FixedUpdate replaces it.
        Vector3 inputDir = new Vector3(moveInput.x, 0f, moveInput.y);
        UpdateAnimatorParameters(inputDir.magnitude);

        // WaitForSeconds uses scaled time, so the cooldown stretches or pauses with
        // Time.timeScale.
        yield return new WaitForSeconds(dashCooldown);
        // If the GameObject is deactivated during the dash or the cooldown, the coroutine stops and
        // OnDisable has already reset the flags.
        canDash = true;
    }

    private void CacheDashParticles()
    {
        if (dashDustRoot == null)
        {
            dashDustParticleSystems = null;
            return;
        }

        // Inactive children are included because StopDashParticles(true) deactivates the root
        // between dashes.
        dashDustParticleSystems = dashDustRoot.GetComponentsInChildren<ParticleSystem>(true);
    }

    private void PlayDashParticles()
    {
        if (dashDustRoot == null)
            return;

        if (dashDustParticleSystems == null || dashDustParticleSystems.Length == 0)
        {
            CacheDashParticles();
        }

        // The root must be active again before Play, since a clearing stop deactivates it.
        dashDustRoot.SetActive(true);

        if (dashDustParticleSystems == null)
            return;

        for (int i = 0; i < dashDustParticleSystems.Length; i++)
        {
            ParticleSystem particleSystem = dashDustParticleSystems[i];
            if (particleSystem == null)
                continue;

            if (clearDashParticlesOnStart)
            {
                particleSystem.Clear(true);
            }

            particleSystem.Play(true);
        }
    }

    private void StopDashParticles(bool clear)
    {
        if (dashDustParticleSystems == null || dashDustParticleSystems.Length == 0)
        {
            CacheDashParticles();
        }

        if (dashDustParticleSystems != null)
        {
            ParticleSystemStopBehavior stopBehavior = clear
                ? ParticleSystemStopBehavior.StopEmittingAndClear
                : ParticleSystemStopBehavior.StopEmitting;

            for (int i = 0; i < dashDustParticleSystems.Length; i++)
            {
                if (dashDustParticleSystems[i] == null)
                    continue;

                dashDustParticleSystems[i].Stop(true, stopBehavior);
            }
        }

        // Only a clearing stop hides the root; the end of a normal dash leaves it visible.
        if (clear && dashDustRoot != null)
        {
            dashDustRoot.SetActive(false);
        }
    }

    private void EnsureAudioSources()
    {
        EnsureWalkAudioSource();
        EnsureDashAudioSource();
    }

    private void EnsureWalkAudioSource()
    {
        if (walkLoopSource == null && createAudioSourceIfMissing)
        {
            walkLoopSource = gameObject.AddComponent<AudioSource>();
        }

        if (walkLoopSource == null)
            return;

        walkLoopSource.playOnAwake = false;
        walkLoopSource.loop = true;
        walkLoopSource.spatialBlend = walkSpatialBlend;
        walkLoopSource.minDistance = walkMinDistance;
        walkLoopSource.maxDistance = walkMaxDistance;
        // With linear rolloff the sound is at full volume inside the min distance and fades to
        // silence at the max distance.
        walkLoopSource.rolloffMode = AudioRolloffMode.Linear;
    }

    private void EnsureDashAudioSource()
    {
        if (dashSfxSource == null && createAudioSourceIfMissing)
        {
            dashSfxSource = gameObject.AddComponent<AudioSource>();
        }

        if (dashSfxSource == null)
            return;

        dashSfxSource.playOnAwake = false;
        dashSfxSource.loop = false;
        dashSfxSource.spatialBlend = dashSpatialBlend;
        dashSfxSource.minDistance = dashMinDistance;
        dashSfxSource.maxDistance = dashMaxDistance;
        dashSfxSource.rolloffMode = AudioRolloffMode.Linear;
    }

    private void StartOrUpdateWalkLoop()
    {
        if (walkLoopSound == null)
            return;

        EnsureWalkAudioSource();

        if (walkLoopSource == null)
            return;

        // Volume and distances are reapplied on every call, so changes to the global SFX volume or
        // these fields take effect while walking.
        walkLoopSource.volume = GetCurrentSfxVolume() * walkVolumeMultiplier;
        walkLoopSource.spatialBlend = walkSpatialBlend;
        walkLoopSource.minDistance = walkMinDistance;
        walkLoopSource.maxDistance = walkMaxDistance;

        if (walkLoopSource.clip != walkLoopSound)
        {
            walkLoopSource.clip = walkLoopSound;
        }

        if (!walkLoopSource.isPlaying)
        {
            walkLoopSource.Play();
        }
    }

    private void StopWalkLoop()
    {
        if (walkLoopSource == null)
            return;

        walkLoopSource.Stop();
    }

    private void PlayDashSound()
    {
        if (dashSound == null)
            return;

        EnsureDashAudioSource();

        if (dashSfxSource == null)
            return;

        dashSfxSource.volume = GetCurrentSfxVolume() * dashVolumeMultiplier;
        dashSfxSource.spatialBlend = dashSpatialBlend;
        dashSfxSource.minDistance = dashMinDistance;
        dashSfxSource.maxDistance = dashMaxDistance;
        // PlayOneShot does not use the source's clip, so overlapping dash sounds can layer, while
        // the source volume set above still scales them.
        dashSfxSource.PlayOneShot(dashSound);
    }

    private float GetCurrentSfxVolume()
    {
        // Without an AudioManager instance, sounds play at the multiplier alone.
        if (AudioManager.Instance == null)
            return 1f;

        return AudioManager.Instance.GetSfxVolume();
    }
}
