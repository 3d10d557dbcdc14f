/*
 * Moves a unit with physics forces along a grid path and changes the health of what it touches.
 * Once a second, enemy units pick the nearest building that has Health and call MoveTo, which runs
 * an A* search over whole-number cells and skips cells GameState reports as occupied. Update then
 * steers the Rigidbody2D toward the furthest waypoint it can reach in a straight line, sets
 * rotation and audio volume from that movement, and applies health changes within a 2 by 2 box.
 */
using System.Collections.Generic;
using UnityEngine;

public class Worker : MonoBehaviour
{
    public float MaxForce;
    public bool IsEnemy;
    public LayerMask Mask;

    private Vector2 target;
    private List<Vector2> path;
    private float pathTimer;
    private Quaternion targetRot = new Quaternion();
    private float enemyTimer;

    void Start()
    {
        target = transform.position;
    }

    void Update()
    {
        if (IsEnemy)
        {
            enemyTimer += Time.deltaTime;
            if (enemyTimer > 1)
            {
                // resets value
                enemyTimer = 0;

                // find closest building
                Building closest = null;
                float closestDist = float.PositiveInfinity;
                foreach (var b in FindObjectsOfType<Building>())
                {
                    if (b.GetComponent<Health>() == null)
                        continue;

                    float d = Vector3.Distance(b.transform.position, transform.position);
                    if (d < closestDist)
                    {
                        closest = b;
                        closestDist = d;
                    }
                }

                // go towards the building if found
                if (closest != null)
                {
                    MoveTo(closest.transform.position);
                }

            }
        }



        // MoveTo sets this to zero, so on the next frame it goes negative and a waypoint is picked
        // at once. After that, waypoints are picked again every second, or whenever the unit is
        // within one unit of its target.
        pathTimer -= Time.deltaTime;

        if (path != null)
        {
            if ((pathTimer < 0) || Vector2.Distance(transform.position, target) < 1)
            {
                pathTimer = 1;

                int idx = 0;
                // Walks the waypoints in order and keeps the last one that a 0.25 radius circle
                // cast on Mask reaches unblocked, stopping at the first blocked one. Waypoints
                // before the kept one are dropped. If the first waypoint is blocked, the target
                // stays as it was.
                for (int i = 0; i < path.Count; ++i)
                {
                    var p = path[i];
                    var d = new Vector2(p.x - transform.position.x, p.y - transform.position.y);
                    var r = Physics2D.CircleCastAll(transform.position, 0.25f, d, Vector2.Distance(transform.position, p), Mask.value);
                    if (r.Length == 0)
                    {
                        target = p;
                        idx = i;
                    }
                    else
                    {
                        break;
                    }
                }
                path.RemoveRange(0, idx);
            }
        }

        var targetDir = target - new Vector2(transform.position.x, transform.position.y);
        // Longer vectors are cut to length one, so full MaxForce applies beyond one unit and force
        // falls off linearly inside it, for example half force at 0.5 units.
        if (targetDir.sqrMagnitude > 1)
        {
            targetDir.Normalize();
        }

        var rb = GetComponent<Rigidbody2D>();
        rb.AddForce(targetDir * MaxForce);

        // Minus 90 turns a sprite facing up toward the travel direction.
        float rot = Mathf.Atan2(targetDir.y, targetDir.x) * Mathf.Rad2Deg - 90f;
        // Rotation only changes when the target is more than 0.3 units away, and it eases toward
        // the direction by Time.deltaTime times 4 each frame.
        if (targetDir.sqrMagnitude > 0.3f * 0.3f)
        {
            targetRot.eulerAngles = new Vector3(0, 0, rot);
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, Time.deltaTime * 4);
        }

        // fade the audio in while we're moving
        var src = GetComponent<AudioSource>();
        // Volume eases toward speed times 4, capped at 1, so full volume is reached at 0.25 units
        // per second. Each frame closes the gap by Time.deltaTime times 5.
        src.volume += ((Mathf.Min(rb.velocity.magnitude * 4, 1) - src.volume) * Time.deltaTime * 5);

        {
            Vector2 bottomLeft = new Vector2(transform.position.x - 1, transform.position.y - 1);
            Vector2 topright = new Vector2(transform.position.x + 1, transform.position.y + 1);
            
            foreach( Collider2D c in Physics2D.OverlapAreaAll( bottomLeft, topright ) )
            {
                Health health = c.gameObject.GetComponent<Health>();
                
                if( health == null || health.enabled == false)
                    continue;
                if( c.gameObject == this)
                    continue;
                
                Building buildingComponent = c.gameObject.GetComponent<Building>();
                Worker workerComponent = c.gameObject.GetComponent<Worker>();

                // Units on opposite sides lose one health per second while in range.
                if( workerComponent != null && ( workerComponent.IsEnemy != this.IsEnemy ) )
                {
                    float amt = -Time.deltaTime;
                    health.Amount = Mathf.Min(health.Amount + amt, health.Max);
                }


                if( buildingComponent != null )
                {
                    // Friendly units repair buildings and enemies damage them, at one point per
                    // second, never above Max.
                    float amt = IsEnemy ? -Time.deltaTime : Time.deltaTime ;
                    health.Amount = Mathf.Min(health.Amount + amt, health.Max);
                }
            }
        }
    }

    public void MoveTo(Vector2 goal)
    {
        // Start and goal are passed swapped, so the search starts at the goal. Since
        // reconstructPath lists the found end first, the path comes back ordered from the unit's
        // own cell toward the goal.
        path = aStar(roundVector2(goal), roundVector2(transform.position));
        pathTimer = 0;

        if (path == null)
        {
            Debug.Log("no path found");
        }
    }

    Vector2Int roundVector2(Vector2 v)
    {
        return new Vector2Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
    }

    List<Vector2> aStar(Vector2Int start, Vector2Int goal)
    {
        // using this https://en.wikipedia.org/wiki/A*_search_algorithm

        var gameState = GameObject.FindObjectOfType<GameState>();

        List<Vector2Int> neighbors = new List<Vector2Int>();
        neighbors.Add(new Vector2Int(1, 0));
        neighbors.Add(new Vector2Int(-1, 0));
        neighbors.Add(new Vector2Int(0, 1));
        neighbors.Add(new Vector2Int(0, -1));

        HashSet<Vector2Int> closedSet = new HashSet<Vector2Int>();
        // The open set is a plain list, scanned in full for the lowest fscore each step; on ties
        // the earliest entry wins.
        List<Vector2Int> openSet = new List<Vector2Int>();
        openSet.Add(start);

        Dictionary<Vector2Int, Vector2Int> cameFrom = new Dictionary<Vector2Int, Vector2Int>();
        Dictionary<Vector2Int, int> gscore = new Dictionary<Vector2Int, int>();
        Dictionary<Vector2Int, int> fscore = new Dictionary<Vector2Int, int>();
        gscore[start] = 0;
        fscore[start] = heuristic(start, goal);

        int counter = 0;
        // The search gives up after 1000 expansions and returns null, as it does when the open set
        // empties.
        while (openSet.Count > 0 && counter++ < 1000)
        {
            int min = int.MaxValue;
            Vector2Int cur = openSet[0];
            foreach (var k in openSet)
            {
                var s = fscore[k];
                if (s < min)
                {
                    min = s;
                    cur = k;
                }
            }

            if (cur.Equals(goal))
            {
                return reconstructPath(cameFrom, cur);
            }

            openSet.Remove(cur);
            closedSet.Add(cur);

            foreach (var delta in neighbors)
            {
                var neighbor = cur + delta;

                // already occupied
                if (gameState.ObjectsAt(neighbor.x, neighbor.y).Count > 0)
                    continue;

                // already in closed set
                if (closedSet.Contains(neighbor))
                    continue;

                // update openSet
                if (!openSet.Contains(neighbor))
                {
                    openSet.Add(neighbor);
                }

                // alt is gscore + distance between neighbor and current, which is always 1
                var alt = getValue(gscore, cur) + 1;
                // Unknown cells score int.MaxValue / 2, so a first visit always passes and adding
                // one cannot overflow.
                if (alt > getValue(gscore, neighbor))
                    continue;

                // this neighbor is better than any other
                cameFrom[neighbor] = cur;
                gscore[neighbor] = alt;
                fscore[neighbor] = alt + heuristic(neighbor, goal);
            }
        }
        Debug.Log("iterations: " + counter);
        return null;
    }

    List<Vector2> reconstructPath(Dictionary<Vector2Int, Vector2Int> cameFrom, Vector2Int current)
    {
        List<Vector2> ret = new List<Vector2>();
        // The list starts at the end cell and follows cameFrom back to the search start, which has
        // no entry.
        ret.Add(new Vector2(current.x, current.y));

        while (cameFrom.ContainsKey(current))
        {
            current = cameFrom[current];
            ret.Add(new Vector2(current.x, current.y));
        }
        return ret;
    }

    int getValue(Dictionary<Vector2Int, int> score, Vector2Int key)
    {
        if (score.ContainsKey(key))
        {
            return score[key];
        }
        else
        {
            return int.MaxValue / 2;
        }
    }

    /// <summary>
    /// With four-way steps of cost one this never overestimates; (0,0) to (3,-2) gives 3 + 2 = 5.
    /// </summary>
    int heuristic(Vector2Int p1, Vector2Int p2)
    {
        // manhattan distance
        return Mathf.Abs(p1.x - p2.x) + Mathf.Abs(p1.y - p2.y);
    }

}
