/*
 * Runs a spawner state machine that begins in Spawn with zero health. In Spawn and Breach, health
 * drains at breachSpeed. Breach falls back to Spawn once health drops under breachPoint, and Spawn
 * instantiates the prefab every spawnDelay seconds. The player entering the trigger in Spawn or
 * Breach starts Repair, where health climbs at regainSpeed to 100 and the state becomes Idle.
 * Leaving during Repair starts Breach. A child light shows red while spawning, otherwise yellow to
 * green by health.
 */
using UnityEngine;

public class SwarmFactory : MonoBehaviour
{
    enum State
    {
        Idle,
        Spawn,
        Repair,
        Breach
    };

    public GameObject spawnPrefab;

    public bool enableSpawning = true;
    public float spawnDelay = 10f;
    /// <summary>
    /// Starting at -1 lets the first spawn happen once Time.time passes spawnDelay - 1, for example
    /// after 9 seconds.
    /// </summary>
    float lastSpawnTime = -1;

    State state = State.Spawn;
    public float regainSpeed = 10f;
    float health;

    public float breachPoint = 30f;
    public float breachSpeed = 3f;
    GameObject player;
    float lastPlayerExitTime;
    Light debugLight;

    void Awake()
    {
        player = GameObject.FindGameObjectWithTag( "Player" );
        debugLight = GetComponentInChildren<Light>();
    }

    void Update()
    {
        UpdateLight();

        if ( state == State.Breach || state == State.Spawn )
        {
            health = Mathf.Clamp( health - Time.deltaTime * breachSpeed, 0f, 100f );
            if ( health < breachPoint && state == State.Breach )
            {
                state = State.Spawn;
                // The next spawn is pushed up to 3 seconds later. For example, if the player left
                // at 10 and the breach happens at 20, lastSpawnTime becomes 23, so with a
                // 10-second delay the first spawn comes after 33.
                lastSpawnTime = Time.time + Mathf.Min( 3f, Time.time - lastPlayerExitTime );
            }
        }

        if ( state == State.Spawn )
        {
            if ( Time.time - lastSpawnTime > spawnDelay && enableSpawning )
            {
                Instantiate( spawnPrefab, transform.position, transform.rotation );
                lastSpawnTime = Time.time;
            }
        }
        else if ( state == State.Repair )
        {
            health += Time.deltaTime * regainSpeed;
            if ( health >= 100f )
            {
                health = 100f;
                state = State.Idle;
            }
        }
    }

    void UpdateLight()
    {
        // set light based on state
        if ( debugLight )
        {
            // Health 0 gives yellow and 100 gives green. This runs every Update, so a color set by
            // ChangeLightColor only lasts until the next frame.
            if ( state == State.Repair || state == State.Breach || state == State.Idle )
                debugLight.color = Color.Lerp( Color.yellow, Color.green, health / 100f );
            else
                debugLight.color = Color.red;
        }
    }

    bool CanRepair()
    {
        return state == State.Spawn || state == State.Breach;
    }

    // enter repair mode
    void OnTriggerEnter( Collider other )
    {
        if ( other == player.collider && CanRepair() )
        {
            state = State.Repair;
            ChangeLightColor( Color.green );            
        }
    }

    // exit repair mode - enable breach timer
    void OnTriggerExit( Collider other )
    {
        if ( other == player.collider && state == State.Repair )
        {
            state = State.Breach;
            ChangeLightColor( Color.red );            
            lastPlayerExitTime = Time.time;
        }
    }

    void ChangeLightColor( Color newColor )
    {
        if ( debugLight )
            debugLight.color = newColor;
    }

    void OnGUI()
    {
        // draw percentage
        if ( state == State.Repair )
        {
            Rect rect = new Rect( Screen.width * 0.5f + 30, Screen.height * 0.5f, 100, 40 );
            // The cast truncates, so 99.7 shows as "99%".
            GUI.Label( rect, (int)health + "%" );
        }
    }
}
