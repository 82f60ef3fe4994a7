/*
 * Turns a sound name into an AudioController clip name and lists the names a user can pick from.
 * Play maps built-in names through builtin_sounds and prefixes any other name with Custom, and
 * GetSoundList returns the generated numbered names followed by the built-in keys.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CustomSounds : MonoBehaviour {

    /// <summary>
    /// Keys are the names offered in the list; values are the AudioController names, which differ
    /// from the keys in case for several entries and entirely for MissionSuccess.
    /// </summary>
    static Dictionary<string, string> builtin_sounds = new Dictionary<string,string> {
        {"PulseCannonFire", "PulseCannonFire"},
        {"PulseExplosion", "PulseExplosion"},
        {"MortarFire", "MortarFire"},
        {"MortarExplosion", "MortarExplosion"},
        {"DroneTakeoff", "DroneTakeoff"},
        {"DroneFire", "DroneFire"},
        {"SniperFire", "sniperFire"},
        {"SprayerFire", "sprayerFire"},
        {"CollectorOff", "collectorOff"},
        {"CollectorOn", "collectorOn"},
        {"BerthaShellHit", "berthaShellHit"},
        {"BerthaFire", "berthaFire"},
        {"UnitExplosion", "UnitExplosion"},
        {"UnitLand", "UnitLand"},
        {"UnitTakeOff", "UnitTakeOff"},
        {"UnitPlaced", "unitPlaced"},
        {"ErrorBeep", "errorBeep"},
        {"CreeperShrapnelHit", "creeperShrapnelHit"},
        {"BombExplode", "bombExplode"},
        {"InfoMessage", "infoMessage"},
        {"ShieldGeneratorOn", "shieldGeneratorOn"},
        {"ShieldGeneratorOff", "shieldGeneratorOff"},
        {"CreeperAA", "creeperAA"},
        {"SporeExplosion", "sporeExplosion"},
        {"SporeFire", "sporeFire"},
        {"RunnerExplosion", "runnerExplosion"},
        {"RunnerFire", "RunnerFire"},
        {"Stunned", "Stunned"},
        {"TotemExplosion", "totemExplosion"},
        {"BlackHoleDone", "blackHoleDone"},
        {"MissionSuccess", "Victory March"},
        {"MissionFailure", "missionFailure"},
	};

    /// <summary>
    /// How many numbered names GetSoundList builds per group, for example Explosion0 to
    /// Explosion11.
    /// </summary>
    public const int NUM_EXPLOSIONS = 12;
    public const int NUM_WEAPONS = 34;
    public const int NUM_MISC = 36;
    public const int NUM_RETRO = 27;

    public static void Play(string sound)
    {
        // A null or empty name plays nothing.
        if (sound != null && sound != String.Empty)
        {
            if (builtin_sounds.ContainsKey(sound))
            {
                AudioController.Play(builtin_sounds[sound]);
            }
            else
            {
                // Any name not in builtin_sounds is treated as custom; for example, Weapons5 plays
                // CustomWeapons5.
                AudioController.Play("Custom" + sound);
            }
        }
    }

    /// <summary>
    /// Builds 109 numbered names (12 + 34 + 36 + 27) followed by the 32 built-in keys, 141 entries
    /// in all.
    /// </summary>
    public static List<string> GetSoundList()
    {
        List<string> result = new List<string>();
        for (int i = 0; i < NUM_EXPLOSIONS; i++)
            result.Add("Explosion" + i);
        for (int i = 0; i < NUM_WEAPONS; i++)
            result.Add("Weapons" + i);
        for (int i = 0; i < NUM_MISC; i++)
            result.Add("Misc" + i);
        for (int i = 0; i < NUM_RETRO; i++)
            result.Add("Retro" + i);
        foreach (var key in builtin_sounds.Keys)
            result.Add(key);
        return result;
    }
}
