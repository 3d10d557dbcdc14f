/*
 * Spawns enemy waves on a timer: each Update adds frame time, and once the current wave's Time is
 * passed it places NumEnemies copies of EnemyPrefab in a cluster 20 units off the middle of the
 * buildings. Waves run in list order and the last one repeats.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaveHandler : MonoBehaviour
{
    [System.Serializable]
    public class Wave
    {
        public int NumEnemies;
        public float Time;
    }

    public GameObject EnemyPrefab;
    public List<Wave> Waves;

    private float timer;
    private int curIdx;

    private void Update()
    {
        timer += Time.deltaTime;
        // Waves must hold at least one entry, since it is indexed every frame.
        var wave = Waves[curIdx];

        if (timer > wave.Time)
        {
            float xMin, yMin, xMax, yMax;
            // Starting the box at zero keeps the origin inside it, so with no buildings the
            // cluster centres on the origin.
            xMin = yMin = 0;
            xMax = yMax = 0;

            foreach (var building in FindObjectsOfType<Building>())
            {
                if (building.GetComponent<Health>() == null)
                    continue;

                xMin = Mathf.Min(building.transform.position.x, xMin);
                yMin = Mathf.Min(building.transform.position.y, yMin);
                xMax = Mathf.Max(building.transform.position.x, xMax);
                yMax = Mathf.Max(building.transform.position.y, yMax);
            }

            var angle = Random.Range(0, 2 * Mathf.PI);
            for (int i = 0; i < wave.NumEnemies; ++i)
            {
                var r = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 20;
                r.x += (xMin + xMax) / 2;
                r.y += (yMin + yMax) / 2;

                r.x += Random.Range(-2f, 2f);
                r.y += Random.Range(-2f, 2f);

                Instantiate(EnemyPrefab, r, Quaternion.identity);
            }

            timer -= wave.Time;
            curIdx = Mathf.Min(curIdx + 1, Waves.Count - 1);
        }
    }
}
