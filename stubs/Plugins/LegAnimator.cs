// Stand-in for the leg locomotion script package the game used (LegAnimator and its LegState), written
// from its callers: PlayFootstepAudio and PlayBotFootstepAudio read legStates[0] (left) and [1] (right)
// each frame and play a step when a leg's cycleTime passes its prelandTime, ready again once the cycle
// has wrapped below postliftTime; IMController and BaseBot switch the animator off and on (enabled).
// Each leg's cycle (0..1, wrapping) advances with the character's horizontal movement, one cycle per
// stride; the right leg runs half a cycle behind the left. Standing still, the legs do not cycle; a
// jump of more than TeleportDistance in one frame (placing the character) is no step.
// As the package's setup does, the start gives it the character's motion clips (motions), each with the
// horizontal speed it is made for and its motion group: the animation state whose weight the game's
// script sets for a stance (IMController: "upright_hip", "crouched_hip", "sprint", ...), none for a clip
// always in play. Each frame it weights 1 the clip of the heaviest group nearest the character's speed
// and 0 the other motion clips (the footsteps read these weights); no blending beyond that pick.
using UnityEngine;

/// <summary>One leg's place in its step cycle, in normalized cycle time (0..1).</summary>
public class LegState
{
    public float cycleTime;
    public float prelandTime = 0.55f;
    public float postliftTime = 0.1f;
}

/// <summary>A motion clip, the horizontal speed it is made for, and its motion group (empty: always in play).</summary>
[System.Serializable]
public class LegMotion
{
    public string clip;
    public float speed;
    public string group = "";
}

public class LegAnimator : MonoBehaviour
{
    const float StrideLength = 1.6f;
    const float TeleportDistance = 0.5f;

    public LegState[] legStates;
    public LegMotion[] motions = new LegMotion[0];
    Vector3 lastPosition;

    void Awake()
    {
        legStates = new[] { new LegState(), new LegState { cycleTime = 0.5f } };
        lastPosition = transform.position;
    }

    void OnEnable() { lastPosition = transform.position; }

    void Update()
    {
        Vector3 moved = transform.position - lastPosition;
        lastPosition = transform.position;
        moved.y = 0;
        float advance = moved.magnitude > TeleportDistance ? 0f : moved.magnitude / StrideLength;
        foreach (LegState leg in legStates)
            leg.cycleTime = Mathf.Repeat(leg.cycleTime + advance, 1f);
        if (moved.magnitude <= TeleportDistance && Time.deltaTime > 0f) Weigh(moved.magnitude / Time.deltaTime);
    }

    void Weigh(float speed)
    {
        LegMotion best = null;
        foreach (LegMotion m in motions)
            if (best == null || GroupWeight(m) > GroupWeight(best)
                || GroupWeight(m) == GroupWeight(best) && Mathf.Abs(m.speed - speed) < Mathf.Abs(best.speed - speed))
                best = m;
        foreach (LegMotion m in motions)
            animation[m.clip].weight = m == best ? 1f : 0f;
    }

    float GroupWeight(LegMotion m) { return m.group == "" ? 1f : animation[m.group].weight; }
}
