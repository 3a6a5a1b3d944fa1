/*
 * Spawns the prefab at scene spawn points on a shrinking interval, reachable through a lazily
 * found instance. Spawn points and the player are gathered once at Start. Each spawn uses a point
 * farther than minSpawnDistance from the player, preferring one other than the last used, and
 * faces the player.
 */
using UnityEngine;

public class SwarmManager : MonoBehaviour
{
    // singleton
    private static SwarmManager s_Instance;

    public GameObject spawnPrefab;
    
    public float spawnFrequency = 5f; // seconds
    public float spawnMaxFrequency = 1f;
    public float secsUntilMaxFrequency = 5 * 60f;

    public float minSpawnDistance = 10f;

    SpawnPoint[] spawnPoints;
    float lastSpawnTime = 0f;
    SpawnPoint lastSpawnPoint;

    GameObject player;
    
    public static SwarmManager instance
    {
        get
        {
            if ( s_Instance == null )
            {
                s_Instance = FindObjectOfType( typeof( SwarmManager ) ) as SwarmManager;
            }

            return s_Instance;
        }
    }

    void Start()
    {
        spawnPoints = FindObjectsOfType( typeof( SpawnPoint ) ) as SpawnPoint[];
        player = GameObject.FindGameObjectWithTag( "Player" );
    }
        
    void Update()
    {
        // The interval goes from spawnFrequency down to spawnMaxFrequency. With the defaults at
        // 150 seconds, t is 0.5 and the interval is 3 seconds. Lerp clamps t, so after 300 seconds
        // it stays at 1.
        if ( Time.time - lastSpawnTime > Mathf.Lerp(spawnFrequency, spawnMaxFrequency, Time.time/secsUntilMaxFrequency) )
        {
            SpawnPoint newSpawnPoint = null;
            int start = Random.Range( 0, spawnPoints.Length );
            // try to select a spawn point until a point that wasn't just used
            for ( int i = 0, idx = start; i < spawnPoints.Length; ++i )
            {
                SpawnPoint spawnPoint = spawnPoints[ idx ];
                if ( Vector3.Distance( player.transform.position, spawnPoint.gameObject.transform.position ) > minSpawnDistance )
                {
                    newSpawnPoint = spawnPoint;                    
                    if(newSpawnPoint != lastSpawnPoint)
                        break;
                }
                
                if ( ++idx >= spawnPoints.Length )
                    idx = 0;
            }

            // spawn bug at new location
            if ( newSpawnPoint )
            {
                Instantiate( spawnPrefab, newSpawnPoint.transform.position, Quaternion.LookRotation(player.transform.position - newSpawnPoint.transform.position) );
                lastSpawnTime = Time.time;
                lastSpawnPoint = newSpawnPoint;
            }
        }       
    }
}
