using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle track. A monster hit while it is after the local player engages it: the track plays
/// on its own source and the map's music is ducked to silence. A few seconds after the last engaged
/// monster is dead, gone or calm, the track stops and the map's music comes back.
/// </summary>
public class BattleMusic : MonoBehaviour
{
    const string Clip = "Musics/battle";
    /// <summary>Seconds of quiet after the fight before the map's music returns.</summary>
    const float Linger = 4f;

    static BattleMusic instance;

    readonly List<NetEnemy> engaged = new List<NetEnemy>();
    AudioSource source;
    float lastFightAt;

    public static void Engage(NetEnemy enemy)
    {
        if (enemy == null) return;
        if (instance == null)
        {
            var clip = Resources.Load<AudioClip>(Clip);
            if (clip == null)
            {
                Debug.LogWarning("[BattleMusic] no music at Resources/" + Clip);
                return;
            }
            // Not kept across scenes: a map change ends the fight and OnDestroy lifts the duck.
            instance = new GameObject("BattleMusic").AddComponent<BattleMusic>();
            instance.source = instance.gameObject.AddComponent<AudioSource>();
            instance.source.clip = clip;
            instance.source.loop = true;
            instance.source.volume = 0.8f;
            instance.source.Play();
            MusicPlayer.SetDuck(0f);
        }
        if (!instance.engaged.Contains(enemy)) instance.engaged.Add(enemy);
        instance.lastFightAt = Time.time;
    }

    void Update()
    {
        // Dead, gone or calmed monsters let go; the rest keep the fight going.
        engaged.RemoveAll(e => e == null || e.IsDead || e.aggroUid == "");
        if (engaged.Count > 0) lastFightAt = Time.time;
        else if (Time.time - lastFightAt >= Linger) Destroy(gameObject);
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
        if (source != null) source.Stop();
        MusicPlayer.SetDuck(1f);
    }
}
